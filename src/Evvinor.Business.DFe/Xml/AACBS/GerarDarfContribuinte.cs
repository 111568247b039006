using System;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Requisição em lote de emissão de DARFs como contribuinte (pessoa jurídica).
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "GerarDarfContribuinteTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("gerarDarfContribuinte", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class GerarDarfContribuinte : AACBSBase
    {
        #region Propriedades

        /// <summary>
        /// CNPJ do contribuinte para o qual o DARF será gerado.
        /// </summary>
        [XmlElement("cnpj")]
        public string Cnpj { get; set; }

        /// <summary>
        /// Código de apuração - PA.
        /// </summary>
        [XmlElement("pa")]
        public string Pa { get; set; }

        /// <summary>
        /// Código da opção de pagamento (ver tabela de "opçõesPagamento").
        /// </summary>
        [XmlElement("opcaoPagamento")]
        public string OpcaoPagamento { get; set; }

        /// <summary>
        /// Valor parcial do tributo quando a opção de pagamento escolhida for "valorParcial".
        /// </summary>
        [XmlIgnore]
        public decimal? ValorDarfParcial { get; set; }

        /// <summary>
        /// Valor parcial do tributo quando a opção de pagamento escolhida for "valorParcial".
        /// (Campo. Uso interno para geração do XML)
        /// </summary>
        [XmlElement("valorDarfParcial")]
        public string ValorDarfParcialField
        {
            // ValorDarfParcial is ignored by the serializer. Returning null here omits
            // valorDarfParcial from the request, which is how a request without a partial amount
            // is written.
            get => ValorDarfParcial.HasValue ? AACBSFormat.FormatDecimal(ValorDarfParcial.Value) : null;
            // No element leaves the value null. An empty element is passed to ParseDecimal as an
            // empty string rather than treated as null.
            set => ValorDarfParcial = value == null ? (decimal?)null : AACBSFormat.ParseDecimal(value);
        }

        #endregion Propriedades
    }
}
