using System;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Requisição da consulta de situação de uma solicitação assíncrona.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "ConsultarSituacaoSolicitacaoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("consultarSituacaoSolicitacao", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class ConsultarSituacaoSolicitacao : AACBSBase
    {
        #region Propriedades

        /// <summary>
        /// Tiquete UUID devolvido pela operação assíncrona.
        /// </summary>
        [XmlElement("tiqueteSolicitacao")]
        public string TiqueteSolicitacao { get; set; }

        #endregion Propriedades
    }
}
