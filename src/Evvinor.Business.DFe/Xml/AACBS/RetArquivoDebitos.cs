using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno do arquivo de débitos (solicitação por CNPJ do adquirente).
    /// </summary>
    [XmlRoot("retArquivoDebitos", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlType(TypeName = "RetArquivoDebitosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class RetArquivoDebitos : XMLBase
    {
        /// <summary>
        /// UUID do trabalho que produziu o arquivo.
        /// </summary>
        [XmlElement("tiqueteSolicitacao", Order = 0)]
        public string TiqueteSolicitacao { get; set; }

        /// <summary>
        /// NI do adquirente do arquivo.
        /// </summary>
        [XmlElement("ni", Order = 1)]
        public string Ni { get; set; }

        /// <summary>
        /// NIs dos fornecedores cujos débitos tiveram seus nomes preservados neste arquivo.
        /// </summary>
        [XmlElement("niConsumidor", Order = 2)]
        public string NiConsumidor { get; set; }

        /// <summary>
        /// Data-hora da geração do arquivo.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset GeradoEm
        {
            // GeradoEmField is the only stored state, and this getter parses it anew on each
            // access. No null check is made, so geradoEm must have been read or assigned first.
            get => AACBSFormat.ParseInstant(GeradoEmField);
            // Keeps only the formatted text. Every element here has an explicit Order, and
            // XmlSerializer rejects the type if a new element is added without one.
            set => GeradoEmField = AACBSFormat.FormatInstant(value);
        }

        /// <summary>
        /// Data-hora da geração do arquivo.
        /// (Campo. Uso interno para leitura do XML)
        /// </summary>
        [XmlElement("geradoEm", Order = 3)]
        public string GeradoEmField { get; set; }

        /// <summary>
        /// Versão do formato do arquivo.
        /// </summary>
        [XmlAttribute("versao")]
        public string Versao { get; set; } = "1.00";

        /// <summary>
        /// Grupos de débito (DF-e como informante) devolvidos pela apuração.
        /// </summary>
        [XmlArray("apuracao", Order = 4)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<ApuracaoDebitos> Apuracao { get; set; } = new List<ApuracaoDebitos>();
    }
}
