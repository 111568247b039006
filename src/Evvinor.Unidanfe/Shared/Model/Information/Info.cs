using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Evvinor.Unidanfe.Shared.Model.Information
{
    /// <summary>
    /// Informações devolvidas pela ação INFO: o XML &lt;contasEmail&gt; com um &lt;contaEmail&gt; por conta
    /// </summary>
    [XmlRoot(ElementName = "contasEmail")]
    public class Info
    {
        [XmlElement(ElementName = "contaEmail")]
        public List<ContaEmail> ContasEmail { get; set; } = new List<ContaEmail>();

        /// <summary>
        /// Lê o XML devolvido pela DLL; texto vazio ou nulo dá uma lista vazia.
        /// </summary>
        public static explicit operator Info(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return new Info();
            }

            using (var reader = new StringReader(xml))
            {
                return (Info)new XmlSerializer(typeof(Info)).Deserialize(reader);
            }
        }
    }
}
