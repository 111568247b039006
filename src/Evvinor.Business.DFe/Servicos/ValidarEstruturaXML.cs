using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Xml;

namespace Evvinor.Business.DFe.Servicos
{
    /// <summary>
    /// Valida o XML de envio ou de retorno de um serviço pelo contrato tirado das próprias classes
    /// do XML: o schema da classe de envio (a operação, por exemplo Xml.AACBS.ConsultarDebitos)
    /// e da de retorno ("Ret" + operação). No envio, cada chave da rota da operação ({cnpj},
    /// {tiqueteSolicitacao}...) exige o campo de mesmo nome preenchido.
    /// </summary>
    public class ValidarEstruturaXML
    {
        private static readonly ConcurrentDictionary<Servico, XmlSchemaSet> Schemas = new ConcurrentDictionary<Servico, XmlSchemaSet>();

        /// <summary>
        /// O XML passou na validação.
        /// </summary>
        public bool Validado { get; private set; }

        /// <summary>
        /// Motivo da recusa, quando não validado.
        /// </summary>
        public string MensagemRetorno { get; private set; }

        /// <summary>
        /// Valida o documento pelo contrato do serviço da configuração.
        /// </summary>
        public ValidarEstruturaXML ValidarServico(XmlDocument documento, Configuracao configuracao)
        {
            try
            {
                var operacao = configuracao.Servico.ToString().Substring(configuracao.TipoDFe.ToString().Length);
                var configuracoes = new XmlReaderSettings { ValidationType = ValidationType.Schema, Schemas = Schemas.GetOrAdd(configuracao.Servico, _ => GerarSchemas(configuracao.TipoDFe, operacao)) };
                // Os avisos também recusam: um elemento fora do schema (outro namespace) só gera aviso.
                configuracoes.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                configuracoes.ValidationEventHandler += (_, e) => throw e.Exception;
                using (var leitor = XmlReader.Create(new XmlNodeReader(documento), configuracoes))
                {
                    while (leitor.Read()) { }
                }
                if (documento.DocumentElement.LocalName == char.ToLowerInvariant(operacao[0]) + operacao.Substring(1))
                {
                    configuracao.Load(operacao);
                    foreach (Match chave in Regex.Matches(configuracao.RequestURIProducao, @"\{(\w+)\}"))
                    {
                        if (string.IsNullOrEmpty(documento.DocumentElement[chave.Groups[1].Value, documento.DocumentElement.NamespaceURI]?.InnerText))
                        {
                            throw new XmlSchemaValidationException($"Campo {chave.Groups[1].Value} obrigatório.");
                        }
                    }
                }
                Validado = true;
                MensagemRetorno = null;
            }
            catch (Exception ex)
            {
                Validado = false;
                MensagemRetorno = ex.Message;
            }
            return this;
        }

        /// <summary>
        /// Gera o schema das classes de envio e de retorno da operação.
        /// </summary>
        private static XmlSchemaSet GerarSchemas(TipoDFe tipoDFe, string operacao)
        {
            var schemas = new XmlSchemas();
            var exportador = new XmlSchemaExporter(schemas);
            var importador = new XmlReflectionImporter();
            foreach (var classe in new[] { operacao, "Ret" + operacao })
            {
                var tipo = typeof(XMLBase).Assembly.GetType($"{typeof(XMLBase).Namespace}.{tipoDFe}.{classe}", true);
                exportador.ExportTypeMapping(importador.ImportTypeMapping(tipo));
            }
            var conjunto = new XmlSchemaSet();
            foreach (XmlSchema schema in schemas)
            {
                conjunto.Add(schema);
            }
            conjunto.Compile();
            return conjunto;
        }
    }
}
