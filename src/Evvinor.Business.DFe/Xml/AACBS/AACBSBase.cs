using System;
using System.Xml.Serialization;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Classe base dos XMLs de envio do AACBS.
    /// </summary>
    [Serializable]
    public abstract class AACBSBase : XMLBase
    {
    }

    /// <summary>
    /// Classe base dos XMLs de retorno do AACBS.
    /// </summary>
    [Serializable]
    public abstract class RetornoAACBSBase : XMLBase
    {
        /// <summary>
        /// Preenchido quando não houve retorno do web service (o serviço não foi executado ou
        /// falhou). Não faz parte do XML.
        /// </summary>
        [XmlIgnore]
        public ErroLocal ErroLocal { get; set; }
    }

    /// <summary>
    /// Indica que o resultado não veio do web service: não houve retorno.
    /// </summary>
    [Serializable]
    public class ErroLocal
    {
    }
}
