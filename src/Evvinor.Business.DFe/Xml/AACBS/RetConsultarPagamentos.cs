using System;
using System.Xml;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno da solicitação de pagamentos - DARF como adquirente.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RetConsultarPagamentosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("retConsultarPagamentos", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class RetConsultarPagamentos : RetornoAACBSBase
    {
        #region Propriedades

        /// <summary>
        /// UUID solicitação assíncrona.
        /// </summary>
        [XmlElement("tiqueteSolicitacao")]
        public string TiqueteSolicitacao { get; set; }

        /// <summary>
        /// Tempo médio estimado para execução da solicitação em segundos.
        /// </summary>
        [XmlIgnore]
        public int? TEASegundos { get; set; }

        /// <summary>
        /// Tempo médio estimado para execução da solicitação em segundos.
        /// </summary>
        [XmlElement("tEASegundos")]
        public string TEASegundosField
        {
            // Null leaves tEASegundos out of written XML. Digits are written
            // culture-independently, for example 30 as "30".
            get => TEASegundos.HasValue ? XmlConvert.ToString(TEASegundos.Value) : null;
            // A missing element keeps TEASegundos null. An empty or non-numeric element throws
            // FormatException, and text above 2147483647 throws OverflowException.
            set => TEASegundos = value == null ? (int?)null : XmlConvert.ToInt32(value);
        }

        /// <summary>
        /// Código do erro ocorrido conforme tabela de códigos de erro.
        /// </summary>
        [XmlElement("codigoErro")]
        public string CodigoErro { get; set; }

        /// <summary>
        /// Mensagem explicativa do erro ocorrido conforme tabela de códigos de erro.
        /// </summary>
        [XmlElement("mensagemErro")]
        public string MensagemErro { get; set; }

        #endregion Propriedades
    }
}
