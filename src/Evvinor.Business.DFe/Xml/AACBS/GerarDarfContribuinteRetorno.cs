using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Informações do DARF gerado como contribuinte.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "GerarDarfContribuinteDadosDarfTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class GerarDarfContribuinteDadosDarf
    {
        /// <summary>
        /// Chave PIX associada ao DARF.
        /// </summary>
        [XmlElement("chavePIX")]
        public string ChavePIX { get; set; }

        /// <summary>
        /// Código de barras do DARF.
        /// </summary>
        [XmlElement("codigoBarras")]
        public string CodigoBarras { get; set; }

        /// <summary>
        /// URL (anyURI) para download do PDF do DARF.
        /// </summary>
        [XmlElement("linkDarfPDF", DataType = "anyURI")]
        public string LinkDarfPDF { get; set; }
    }

    /// <summary>
    /// Informações do pagamento do DARF emitido como contribuinte.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "GerarDarfContribuinteInformacoesPagamentoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class GerarDarfContribuinteInformacoesPagamento
    {
        /// <summary>
        /// Limite máximo de prazo, em dias corridos, para o pagamento do tributo a partir da data de emissão.
        /// </summary>
        [XmlElement("dataMaximaPagamento")]
        public string DataMaximaPagamento { get; set; }

        /// <summary>
        /// Data de vencimento para o pagamento do tributo.
        /// </summary>
        [XmlElement("dataVencimento")]
        public string DataVencimento { get; set; }

        /// <summary>
        /// O valor do tributo principal.
        /// </summary>
        [XmlIgnore]
        public decimal ValorDarfPrincipal { get; set; }

        /// <summary>
        /// O valor do tributo principal.
        /// (Campo. Uso interno para geração do XML)
        /// </summary>
        [XmlElement("valorDarfPrincipal")]
        public string ValorDarfPrincipalField
        {
            // All four amounts here are plain decimals, so each getter always emits an element,
            // even for 0.
            get => AACBSFormat.FormatDecimal(ValorDarfPrincipal);
            // If valorDarfPrincipal is absent, the setter is not called and the amount reads as 0,
            // indistinguishable from a real zero.
            set => ValorDarfPrincipal = AACBSFormat.ParseDecimal(value);
        }

        /// <summary>
        /// O valor da multa do DARF.
        /// </summary>
        [XmlIgnore]
        public decimal ValorDarfMulta { get; set; }

        /// <summary>
        /// O valor da multa do DARF.
        /// (Campo. Uso interno para geração do XML)
        /// </summary>
        [XmlElement("valorDarfMulta")]
        public string ValorDarfMultaField
        {
            // Always written, 0 included.
            get => AACBSFormat.FormatDecimal(ValorDarfMulta);
            // A missing valorDarfMulta reads as 0.
            set => ValorDarfMulta = AACBSFormat.ParseDecimal(value);
        }

        /// <summary>
        /// O valor dos juros do DARF.
        /// </summary>
        [XmlIgnore]
        public decimal ValorDarfJuros { get; set; }

        /// <summary>
        /// O valor dos juros do DARF.
        /// (Campo. Uso interno para geração do XML)
        /// </summary>
        [XmlElement("valorDarfJuros")]
        public string ValorDarfJurosField
        {
            // Written even when zero.
            get => AACBSFormat.FormatDecimal(ValorDarfJuros);
            // A missing valorDarfJuros reads as 0.
            set => ValorDarfJuros = AACBSFormat.ParseDecimal(value);
        }

        /// <summary>
        /// O valor total do DARF.
        /// </summary>
        [XmlIgnore]
        public decimal ValorDarfTotal { get; set; }

        /// <summary>
        /// O valor total do DARF.
        /// (Campo. Uso interno para geração do XML)
        /// </summary>
        [XmlElement("valorDarfTotal")]
        public string ValorDarfTotalField
        {
            // Written even when zero.
            get => AACBSFormat.FormatDecimal(ValorDarfTotal);
            // A missing valorDarfTotal reads as 0. The total is taken as sent, not computed from
            // principal, fine and interest.
            set => ValorDarfTotal = AACBSFormat.ParseDecimal(value);
        }
    }

    /// <summary>
    /// Retorno da emissão de DARF como contribuinte (pessoa jurídica).
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RetGerarDarfContribuinteTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("retGerarDarfContribuinte", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class RetGerarDarfContribuinte : RetornoAACBSBase
    {
        /// <summary>
        /// Define <c>DadosInvalidos</c> como nulo quando o nó <c>dadosInvalidos</c> não estiver presente no documento.
        /// </summary>
        public override void ReadXml(XmlDocument document)
        {
            // Must stay before the reset below so that the reset has the final word on
            // DadosInvalidos.
            base.ReadXml(document);

            // Checks only direct children of the root element, matched by local name and exact
            // namespace. A document without a root element fails here on DocumentElement.
            if (document.DocumentElement["dadosInvalidos", "http://www.evvinor.com.br/dfe/aacbs"] == null)
            {
                // Null marks an absent node, so callers can tell it apart from a present node,
                // whose content base.ReadXml has already read.
                DadosInvalidos = null;
            }
        }

        #region Propriedades

        /// <summary>
        /// Número de controle gerado internamente a cada solicitação. Identificador único para operações de rastreio e pesquisa no sistema.
        /// </summary>
        [XmlElement("cdRetorno")]
        public string CdRetorno { get; set; }

        /// <summary>
        /// Informações do DARF gerado.
        /// </summary>
        [XmlElement("darf")]
        public GerarDarfContribuinteDadosDarf Darf { get; set; }

        /// <summary>
        /// Informações do pagamento.
        /// </summary>
        [XmlElement("informacoesPagamento")]
        public GerarDarfContribuinteInformacoesPagamento InformacoesPagamento { get; set; }

        /// <summary>
        /// Mensagem explicativa da situação da solicitação, conforme tabela de códigos de erros.
        /// </summary>
        [XmlElement("mensagem")]
        public string Mensagem { get; set; }

        /// <summary>
        /// Códigos dos campos inválidos.
        /// </summary>
        [XmlArray("dadosInvalidos")]
        [XmlArrayItem("item", IsNullable = true)]
        public List<string> DadosInvalidos { get; set; }

        #endregion Propriedades
    }
}
