using System;
using System.Xml;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Informações do DARF gerado como adquirente.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "GerarDarfAdquirenteDadosDarfTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class GerarDarfAdquirenteDadosDarf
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
    /// Informações do pagamento do DARF emitido como adquirente.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "GerarDarfAdquirenteInformacoesPagamentoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class GerarDarfAdquirenteInformacoesPagamento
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
        /// O valor do DARF sem os efeitos de multa e juros.
        /// </summary>
        [XmlIgnore]
        public decimal ValorDarfPrincipal { get; set; }

        /// <summary>
        /// O valor do DARF sem os efeitos de multa e juros.
        /// (Campo. Uso interno para geração do XML)
        /// </summary>
        [XmlElement("valorDarfPrincipal")]
        public string ValorDarfPrincipalField
        {
            // ValorDarfPrincipal is not nullable, so this getter always yields text and the
            // element is always written, zero included.
            get => AACBSFormat.FormatDecimal(ValorDarfPrincipal);
            // When valorDarfPrincipal is missing from a response, this setter is never called and
            // the amount stays 0, the same as an explicit zero.
            set => ValorDarfPrincipal = AACBSFormat.ParseDecimal(value);
        }

        /// <summary>
        /// O valor do DARF considerando multa e juros, quando aplicável.
        /// </summary>
        [XmlIgnore]
        public decimal ValorDarfTotal { get; set; }

        /// <summary>
        /// O valor do DARF considerando multa e juros, quando aplicável.
        /// (Campo. Uso interno para geração do XML)
        /// </summary>
        [XmlElement("valorDarfTotal")]
        public string ValorDarfTotalField
        {
            // Same rule as the principal amount: always written, including 0.
            get => AACBSFormat.FormatDecimal(ValorDarfTotal);
            // A missing valorDarfTotal leaves the amount at 0.
            set => ValorDarfTotal = AACBSFormat.ParseDecimal(value);
        }
    }

    /// <summary>
    /// Retorno da emissão de DARF como adquirente.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RetGerarDarfAdquirenteTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("retGerarDarfAdquirente", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class RetGerarDarfAdquirente : RetornoAACBSBase
    {
        /// <summary>
        /// Define <c>DadosInvalidos</c> como nulo quando o nó <c>dadosInvalidos</c> não estiver presente no documento.
        /// </summary>
        public override void ReadXml(XmlDocument document)
        {
            // Runs first so the reset below is the last write to DadosInvalidos. Reversing the
            // order would let the base read set it again.
            base.ReadXml(document);

            // The indexer looks only at direct children of the root with this exact local name and
            // namespace, so a node in another namespace counts as absent. The document must have a
            // root element, since DocumentElement is dereferenced here.
            if (document.DocumentElement["dadosInvalidos", "http://www.evvinor.com.br/dfe/aacbs"] == null)
            {
                // Null means the node was absent. A present node keeps what base.ReadXml produced,
                // so callers can tell the two cases apart.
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
        public GerarDarfAdquirenteDadosDarf Darf { get; set; }

        /// <summary>
        /// Informações do pagamento.
        /// </summary>
        [XmlElement("informacoesPagamento")]
        public GerarDarfAdquirenteInformacoesPagamento InformacoesPagamento { get; set; }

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
        public System.Collections.Generic.List<string> DadosInvalidos { get; set; }

        #endregion Propriedades
    }
}
