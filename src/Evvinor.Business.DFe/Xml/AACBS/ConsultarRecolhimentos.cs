using System;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Requisição da consulta de recolhimentos.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "ConsultarRecolhimentosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("consultarRecolhimentos", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class ConsultarRecolhimentos : AACBSBase
    {
        #region Propriedades

        /// <summary>
        /// CNPJ alvo da consulta. Obrigatório para que o administrador possa consultar o lote de outro contribuinte.
        /// Para login de perfil Contribuinte (consulta do tiquete) o campo é opcional.
        /// </summary>
        [XmlElement("cnpj")]
        public string Cnpj { get; set; }

        /// <summary>
        /// Caminho relativo do arquivo a ser consultado, retornado por <c>baixarArquivoRetorno</c> ou <c>consultarLinkDownload</c>.
        /// </summary>
        [XmlElement("urlRetorno")]
        public string UrlRetorno { get; set; }

        #endregion Propriedades
    }
}
