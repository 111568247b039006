using System;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno da consulta de link de download.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RetConsultarLinkDownloadTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("retConsultarLinkDownload", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class RetConsultarLinkDownload : RetornoAACBSBase
    {
        #region Propriedades

        /// <summary>
        /// Link assinado permitindo download sem autenticação.
        /// (anyURI)
        /// </summary>
        [XmlElement("urlAssinada", DataType = "anyURI")]
        public string UrlAssinada { get; set; }

        /// <summary>
        /// Data-hora em que a url assinada vai expirar.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset? UrlAssinadaExpiraEm
        {
            // The null check keeps an absent urlAssinadaExpiraEm from reaching ParseInstant and
            // yields null instead, so callers must handle a missing expiry. Parsing happens on
            // every read.
            get => UrlAssinadaExpiraEmField != null ? AACBSFormat.ParseInstant(UrlAssinadaExpiraEmField) : (DateTimeOffset?)null;
            // Assigning null clears the text, and XmlSerializer then omits the element. Only the
            // formatted text is stored.
            set => UrlAssinadaExpiraEmField = value.HasValue ? AACBSFormat.FormatInstant(value.Value) : null;
        }

        /// <summary>
        /// Data-hora em que a url assinada vai expirar.
        /// (Campo. Uso interno para leitura do XML)
        /// </summary>
        [XmlElement("urlAssinadaExpiraEm")]
        public string UrlAssinadaExpiraEmField { get; set; }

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
