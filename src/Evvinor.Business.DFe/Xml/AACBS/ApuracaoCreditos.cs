using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Créditos de um período de apuração, como <see cref="ApuracaoDebitos"/>.
    /// </summary>
    [XmlType(TypeName = "ApuracaoCreditosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class ApuracaoCreditos
    {
        /// <summary>
        /// Período de apuração (MM/aaaa).
        /// </summary>
        [XmlElement("pa", Order = 0)]
        public string Pa { get; set; }

        /// <summary>
        /// Créditos do período.
        /// </summary>
        [XmlArray("creditos", Order = 1)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<CreditoArquivo> Creditos { get; set; } = new List<CreditoArquivo>();
    }
}
