using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno do arquivo de recolhimentos (solicitação por CNPJ do adquirente).
    /// </summary>
    [XmlRoot("retArquivoRecolhimentos", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlType(TypeName = "RetArquivoRecolhimentosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class RetArquivoRecolhimentos : XMLBase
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
        /// NIs dos fornecedores cujos recolhimentos tiveram seus nomes preservados neste arquivo.
        /// </summary>
        [XmlElement("niConsumidor", Order = 2)]
        public string NiConsumidor { get; set; }

        /// <summary>
        /// Data-hora da geração do arquivo.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset GeradoEm
        {
            // No separate stored value: each read parses GeradoEmField. The text reaches
            // ParseInstant without a null check, so the property should be read only after
            // geradoEm was present in the XML or assigned.
            get => AACBSFormat.ParseInstant(GeradoEmField);
            // Only the formatted text survives. Since every element of this type declares Order,
            // XmlSerializer refuses the type if a new element lacks one.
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
        /// Grupos de recolhimento (DF-e como produtor/fabricante) devolvidos pela apuração.
        /// </summary>
        [XmlArray("apuracao", Order = 4)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<ApuracaoRecolhimentos> Apuracao { get; set; } = new List<ApuracaoRecolhimentos>();
    }
}
