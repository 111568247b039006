using System;
using System.Xml;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno da operação de autenticação.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RetAutenticarTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("retAutenticar", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class RetAutenticar : RetornoAACBSBase
    {
        #region Propriedades

        /// <summary>
        /// Token de acesso.
        /// </summary>
        [XmlElement("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Tipo de token retornado.
        /// </summary>
        [XmlElement("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Tempo de validade do access token, em segundos.
        /// </summary>
        [XmlIgnore]
        public int? ExpiresIn { get; set; }

        /// <summary>
        /// Tempo de validade do access token, em segundos.
        /// </summary>
        [XmlElement("expires_in")]
        public string ExpiresInField
        {
            // Null omits expires_in from written XML. XmlConvert writes culture-independent
            // digits, for example 3600 as "3600".
            get => ExpiresIn.HasValue ? XmlConvert.ToString(ExpiresIn.Value) : null;
            // An absent element leaves ExpiresIn null. An empty element is not null and makes
            // XmlConvert.ToInt32 throw FormatException. Values beyond the int range, such as
            // "2147483648", throw OverflowException. The seconds are kept as given, and no expiry
            // instant is computed.
            set => ExpiresIn = value == null ? (int?)null : XmlConvert.ToInt32(value);
        }

        /// <summary>
        /// Escopo do acesso liberado.
        /// </summary>
        [XmlElement("scope")]
        public string Scope { get; set; }

        /// <summary>
        /// RFC 6749 — "Invalid Client Id", "Bad client credentials", etc.
        /// </summary>
        [XmlElement("error")]
        public string Error { get; set; }

        /// <summary>
        /// Descrição de um erro ocorrido.
        /// </summary>
        [XmlElement("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// URL contendo informações sobre o erro.
        /// (anyURI)
        /// </summary>
        [XmlElement("error_uri", DataType = "anyURI")]
        public string ErrorUri { get; set; }

        #endregion Propriedades
    }
}
