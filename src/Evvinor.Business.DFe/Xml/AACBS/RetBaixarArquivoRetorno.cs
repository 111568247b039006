using System;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno para download do arquivo gerado (exatamente um dos 4 campos).
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RetBaixarArquivoRetornoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("retBaixarArquivoRetorno", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class RetBaixarArquivoRetorno : RetornoAACBSBase
    {
        #region Propriedades

        /// <summary>
        /// Arquivo com os resultados do processamento do arquivo de débitos — DF-e do Adquirente.
        /// </summary>
        [XmlElement("retArquivoDebitos")]
        public RetArquivoDebitos ArquivoDebitos { get; set; }

        /// <summary>
        /// Arquivo com os resultados do processamento do arquivo de créditos — DF-e do Informante.
        /// </summary>
        [XmlElement("retArquivoCreditos")]
        public RetArquivoCreditos ArquivoCreditos { get; set; }

        /// <summary>
        /// Arquivo com os resultados do processamento do arquivo de pagamentos — DARF como adquirente.
        /// </summary>
        [XmlElement("retArquivoPagamentos")]
        public RetArquivoPagamentos ArquivoPagamentos { get; set; }

        /// <summary>
        /// Arquivo com os resultados do processamento do arquivo de recolhimentos — DF-e do Fabricante.
        /// </summary>
        [XmlElement("retArquivoRecolhimentos")]
        public RetArquivoRecolhimentos ArquivoRecolhimentos { get; set; }

        #endregion Propriedades
    }
}
