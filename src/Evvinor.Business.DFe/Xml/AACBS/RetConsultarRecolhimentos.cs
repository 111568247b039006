using System;
using System.Xml;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Retorno da solicitação de recolhimentos.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RetConsultarRecolhimentosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("retConsultarRecolhimentos", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    public class RetConsultarRecolhimentos : RetornoAACBSBase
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
            // Null leaves tEASegundos out of written XML. XmlConvert writes invariant digits, for
            // example 60 as "60".
            get => TEASegundos.HasValue ? XmlConvert.ToString(TEASegundos.Value) : null;
            // An absent element keeps TEASegundos null. Empty or non-numeric text throws
            // FormatException, and a value above 2147483647 throws OverflowException.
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
