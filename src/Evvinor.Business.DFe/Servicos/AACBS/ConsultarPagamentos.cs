/*
 * Opens a query of debts for payment with the AACBS. ExecutarOperacao posts the callback URL as
 * compact JSON to the route with the CNPJ substituted. LerAbertura parses the reply with the
 * shared opening parser and copies its fields into a RetConsultarPagamentos. Envio and Result
 * depend on the state set by InicializarServico.
 */
using System;
using System.Net;
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvinor.Business.DFe.Servicos.Interop;
using Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    /// <summary>Consultar solicitação de débitos para pagamentos junto ao AACBS.</summary>
    public class ConsultarPagamentos : ServicoBase, IInteropService<Xml.AACBS.ConsultarPagamentos>
    {
        /// <summary>Envio.</summary>
        public Xml.AACBS.ConsultarPagamentos Envio => LerEnvio<Xml.AACBS.ConsultarPagamentos>();

        /// <summary>Resultado.</summary>
        public Xml.AACBS.RetConsultarPagamentos Result => LerResultado<Xml.AACBS.RetConsultarPagamentos>();

        internal override Servico Operacao => Servico.AACBSConsultarPagamentos;

        /// <summary/>
        public ConsultarPagamentos() { }

        /// <summary/>
        public ConsultarPagamentos(Xml.AACBS.ConsultarPagamentos xml, Configuracao configuracao) { InicializarServico(xml, configuracao); }

        /// <summary/>
        public ConsultarPagamentos(string conteudoXML, Configuracao configuracao) { InicializarServico(conteudoXML, configuracao); }

        internal override RetornoAACBSBase ExecutarOperacao()
        {
            // Envio runs LerEnvio on each access, so it is cached for both uses below.
            var envio = Envio;
            // A null UrlRetorno becomes "", so the body always carries the urlRetorno key.
            var payload = new JObject { ["urlRetorno"] = envio.UrlRetorno ?? string.Empty };
            // {cnpj} in Rota is replaced by Envio.Cnpj; a null Cnpj simply removes the
            // placeholder.
            return EnviarFiscal(Rota.Replace("{cnpj}", envio.Cnpj), payload.ToString(Formatting.None), LerAbertura);
        }

        /// <summary>
        /// Only TiqueteSolicitacao, TEASegundos, CodigoErro and MensagemErro are carried over from
        /// the parsed opening.
        /// </summary>
        private static Xml.AACBS.RetConsultarPagamentos LerAbertura(JsonElement json, HttpStatusCode status)
        {
            var abertura = RespostaAACBS.Abertura(json, status);
            return new Xml.AACBS.RetConsultarPagamentos { TiqueteSolicitacao = abertura.TiqueteSolicitacao, TEASegundos = abertura.TEASegundos, CodigoErro = abertura.CodigoErro, MensagemErro = abertura.MensagemErro };
        }
    }
}
