using System;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno da consulta da situação de uma solicitação.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RetConsultarSituacaoSolicitacaoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("retConsultarSituacaoSolicitacao", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class RetConsultarSituacaoSolicitacao : RetornoAACBSBase
    {
        #region Propriedades

        /// <summary>
        /// Situação da solicitação assíncrona.
        /// </summary>
        [XmlElement("situacao")]
        public SituacaoSolicitacaoAACBS Situacao { get; set; }

        /// <summary>
        /// XmlSerializer calls ShouldSerializeSituacao before writing situacao. The enum's zero
        /// value, which is also what an unset property holds, is left out of written XML. Reading
        /// is unaffected.
        /// </summary>
        public bool ShouldSerializeSituacao() => Situacao != 0;

        /// <summary>
        /// Código do erro ocorrido conforme tabela de códigos de erro.
        /// </summary>
        [XmlElement("codigoErro")]
        public string CodigoErro { get; set; }

        /// <summary>
        /// Mensagem explicativa do erro ocorrido conforme tabela de códigos de erro.
        /// </summary>
        [XmlElement("mensagemErro")]
        public string MensagemErro { get; set; }

        #endregion Propriedades
    }
}
