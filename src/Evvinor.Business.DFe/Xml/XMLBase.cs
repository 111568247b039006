using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Evvinor.Business.DFe.Xml
{
    /// <summary>
    /// Classe base das classes de XML: gera o XML do objeto e lê um XML para o objeto. Não tem
    /// membros serializados, pois as classes derivadas numeram (Order) os seus elementos.
    /// </summary>
    [Serializable]
    public abstract class XMLBase
    {
        /// <summary>
        /// Gera o XML do objeto.
        /// </summary>
        public virtual XmlDocument GerarXML()
        {
            var documento = new XmlDocument();
            using (var escritor = documento.CreateNavigator().AppendChild())
            {
                new XmlSerializer(GetType()).Serialize(escritor, this);
            }
            return documento;
        }

        /// <summary>
        /// Lê o XML para este objeto: o documento é desserializado e o resultado copiado para os
        /// campos deste objeto.
        /// </summary>
        public virtual void ReadXml(XmlDocument document)
        {
            object lido;
            using (var leitor = new XmlNodeReader(document))
            {
                lido = new XmlSerializer(GetType()).Deserialize(leitor);
            }
            for (var tipo = GetType(); tipo != typeof(object); tipo = tipo.BaseType)
            {
                foreach (var campo in tipo.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    campo.SetValue(this, campo.GetValue(lido));
                }
            }
        }
    }
}
