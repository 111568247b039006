using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno do arquivo de créditos (solicitação por CNPJ do adquirente).
    /// </summary>
    [XmlRoot("retArquivoCreditos", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlType(TypeName = "RetArquivoCreditosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class RetArquivoCreditos : XMLBase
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
        /// NIs dos fornecedores cujos créditos tiveram seus nomes preservados neste arquivo.
        /// </summary>
        [XmlElement("niConsumidor", Order = 2)]
        public string NiConsumidor { get; set; }

        /// <summary>
        /// Data-hora da geração do arquivo.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset GeradoEm
        {
            // Parsed from GeradoEmField on every read; there is no separate stored value. The
            // property is not nullable and the text is not checked for null, so read it only when
            // geradoEm was present or set.
            get => AACBSFormat.ParseInstant(GeradoEmField);
            // Only the formatted text is kept. Every element of this type carries Order, so
            // XmlSerializer requires any new element to carry one too.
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
        /// Grupos de crédito devolvidos pela apuração.
        /// </summary>
        [XmlArray("apuracao", Order = 4)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<ApuracaoCreditos> Apuracao { get; set; } = new List<ApuracaoCreditos>();
    }
}
