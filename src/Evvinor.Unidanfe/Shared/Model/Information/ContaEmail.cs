/*
 * XML-serializable model of one e-mail account: each property maps to a fixed element name, and Id
 * is written as an attribute. The two boolean properties are not serialized themselves; they read
 * and write string or integer backing fields that carry the stored values ("Sim"/"Não" and 1/0).
 */
using System.Xml.Serialization;

namespace Evvinor.Unidanfe.Shared.Model.Information
{
    /// <summary>
    /// Classe para configuração do conta de e-mail, que será utilizado para o processo de envio do XML e PDF para o Cliente
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "contaEmail")]
    public class ContaEmail
    {
        [XmlElement(ElementName = "apelido")]
        public string Apelido { get; set; }

        /// <summary>
        /// Only a stored value of exactly 1 reads as true, so 0, 2 or a missing element (default 0)
        /// all give false; setting it writes back 1 or 0.
        /// </summary>
        [XmlIgnore]
        public bool AutenticarSMTP
        {
            get => AutenticarSMTPField == 1;
            set => AutenticarSMTPField = value ? 1 : 0;
        }

        /// <summary>
        /// Public backing field for AutenticarSMTP; XmlSerializer serializes only public members,
        /// so it has to stay public for the value to round-trip.
        /// </summary>
        [XmlElement(ElementName = "autenticarSMTP")]
        public int AutenticarSMTPField { get; set; }

        [XmlElement(ElementName = "conta")]
        public string Conta { get; set; }

        [XmlElement(ElementName = "email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "enderecoResposta")]
        public object EnderecoResposta { get; set; }

        [XmlElement(ElementName = "erro")]
        public string Erro { get; set; }

        /// <summary>
        /// Serialized as an XML attribute of the root element rather than as a child element.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public int Id { get; set; }

        [XmlElement(ElementName = "nome")]
        public object Nome { get; set; }

        /// <summary>
        /// Only the exact, case-sensitive text "Sim" reads as true; null, "sim" or any other text
        /// gives false, and assigning false stores "Não".
        /// </summary>
        [XmlIgnore]
        public bool Padrao
        {
            get => PadraoField == "Sim";
            set => PadraoField = value ? "Sim" : "Não";
        }

        [XmlElement(ElementName = "padrao")]
        public string PadraoField { get; set; }

        [XmlElement(ElementName = "portaPOP")]
        public int PortaPOP { get; set; }

        [XmlElement(ElementName = "portaSMTP")]
        public int PortaSMTP { get; set; }

        [XmlElement(ElementName = "servidorPOP")]
        public string ServidorPOP { get; set; }

        [XmlElement(ElementName = "servidorSMTP")]
        public string ServidorSMTP { get; set; }
    }
}
