using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno do arquivo de pagamentos - DARF como adquirente (solicitação por CNPJ do adquirente).
    /// </summary>
    [XmlRoot("retArquivoPagamentos", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlType(TypeName = "RetArquivoPagamentosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class RetArquivoPagamentos : XMLBase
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
            // Parsed again from GeradoEmField each time it is read. Because the result is a
            // non-nullable value and the text is not checked for null, geradoEm must have been
            // read or assigned before use.
            get => AACBSFormat.ParseInstant(GeradoEmField);
            // Stores only the formatted text. All elements here use Order, so XmlSerializer needs
            // an Order on any element added later.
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
        /// Grupos de pagamento devolvidos pela apuração.
        /// </summary>
        [XmlArray("apuracao", Order = 4)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<ApuracaoPagamentos> Apuracao { get; set; } = new List<ApuracaoPagamentos>();
    }
}
