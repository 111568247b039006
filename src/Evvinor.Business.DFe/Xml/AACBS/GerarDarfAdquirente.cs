using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Item da solicitação em lote de emissão de DARF como adquirente.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "SolicitacaoDarfAdquirenteTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class SolicitacaoDarfAdquirente
    {
        /// <summary>
        /// Chave de acesso da NF-e, NFC-e, NFCom ou CT-e identificadora da operação.
        /// </summary>
        [XmlElement("chaveDFE")]
        public string ChaveDFE { get; set; }

        /// <summary>
        /// Código da opção de pagamento (ver tabela de “opçõesPagamento”).
        /// </summary>
        [XmlElement("opcaoPagamento")]
        public string OpcaoPagamento { get; set; }

        /// <summary>
        /// Valor parcial do tributo quando a opção de pagamento escolhida for “valorParcial”.
        /// </summary>
        [XmlIgnore]
        public decimal? ValorDarfParcial { get; set; }

        /// <summary>
        /// Valor parcial do tributo quando a opção de pagamento escolhida for “valorParcial”.
        /// (Campo. Uso interno para geração do XML)
        /// </summary>
        [XmlElement("valorDarfParcial")]
        public string ValorDarfParcialField
        {
            // ValorDarfParcial is ignored by the serializer, so only this string reaches the XML.
            // Returning null when no value is set makes XmlSerializer leave out the
            // valorDarfParcial element entirely, so a request without a partial amount carries no
            // such element.
            get => ValorDarfParcial.HasValue ? AACBSFormat.FormatDecimal(ValorDarfParcial.Value) : null;
            // An absent element never calls this setter, so ValorDarfParcial stays null. An empty
            // element arrives as an empty string, not null, and is passed to ParseDecimal.
            set => ValorDarfParcial = value == null ? (decimal?)null : AACBSFormat.ParseDecimal(value);
        }
    }

    /// <summary>
    /// Requisição em lote de emissão de DARFs como adquirente.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "GerarDarfAdquirenteTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("gerarDarfAdquirente", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class GerarDarfAdquirente : AACBSBase
    {
        #region Propriedades

        /// <summary>
        /// CNPJ do contribuinte para o qual o DARF será gerado.
        /// </summary>
        [XmlElement("cnpj")]
        public string Cnpj { get; set; }

        /// <summary>
        /// Itens com a solicitação de DARFs com as respectivas opções de pagamento.
        /// </summary>
        [XmlArray("solicitacoes")]
        [XmlArrayItem("item", IsNullable = true)]
        public List<SolicitacaoDarfAdquirente> Solicitacoes { get; set; }

        #endregion Propriedades
    }
}
