using System.Xml;
using Evvinor.Business.DFe.Xml;

namespace Evvinor.Business.DFe.Utility
{
    /// <summary>
    /// Utilitários de XML dos serviços.
    /// </summary>
    public static class XMLUtility
    {
        /// <summary>
        /// Desserializa o XML pelo ReadXml da própria classe, para que as classes que o
        /// sobrescrevem completem a leitura.
        /// </summary>
        public static T Deserializar<T>(XmlDocument documento) where T : XMLBase, new()
        {
            var objeto = new T();
            objeto.ReadXml(documento);
            return objeto;
        }

        /// <summary>
        /// Texto do XML do AACBS, como foi gerado.
        /// </summary>
        public static string ObterTextoXmlAACBS(XmlDocument documento) => documento.OuterXml;
    }
}
