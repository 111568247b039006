/*
 * Opens a collections query with the AACBS. It sends the callback URL as compact JSON to the route
 * with the CNPJ filled in, and it turns the opening reply into a RetConsultarRecolhimentos through
 * LerAbertura. Envio and Result read the request and response state that InicializarServico
 * prepares in the constructors that take content.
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
    /// <summary>Consultar solicitação de recolhimentos junto ao AACBS.</summary>
    public class ConsultarRecolhimentos : ServicoBase, IInteropService<Xml.AACBS.ConsultarRecolhimentos>
    {
        /// <summary>Envio.</summary>
        public Xml.AACBS.ConsultarRecolhimentos Envio => LerEnvio<Xml.AACBS.ConsultarRecolhimentos>();

        /// <summary>Resultado.</summary>
        public Xml.AACBS.RetConsultarRecolhimentos Result => LerResultado<Xml.AACBS.RetConsultarRecolhimentos>();

        internal override Servico Operacao => Servico.AACBSConsultarRecolhimentos;

        /// <summary/>
        public ConsultarRecolhimentos() { }

        /// <summary/>
        public ConsultarRecolhimentos(Xml.AACBS.ConsultarRecolhimentos xml, Configuracao configuracao) { InicializarServico(xml, configuracao); }

        /// <summary/>
        public ConsultarRecolhimentos(string conteudoXML, Configuracao configuracao) { InicializarServico(conteudoXML, configuracao); }

        internal override RetornoAACBSBase ExecutarOperacao()
        {
            // Envio calls LerEnvio each time, so a single read is kept in a local.
            var envio = Envio;
            // A null UrlRetorno is serialized as an empty string, e.g. {"urlRetorno":""}, never
            // omitted.
            var payload = new JObject { ["urlRetorno"] = envio.UrlRetorno ?? string.Empty };
            // If Cnpj is null, string.Replace removes the {cnpj} placeholder instead of throwing.
            return EnviarFiscal(Rota.Replace("{cnpj}", envio.Cnpj), payload.ToString(Formatting.None), LerAbertura);
        }

        /// <summary>
        /// Delegates parsing to RespostaAACBS.Abertura, then copies its four fields into this
        /// operation's result type.
        /// </summary>
        private static Xml.AACBS.RetConsultarRecolhimentos LerAbertura(JsonElement json, HttpStatusCode status)
        {
            var abertura = RespostaAACBS.Abertura(json, status);
            return new Xml.AACBS.RetConsultarRecolhimentos { TiqueteSolicitacao = abertura.TiqueteSolicitacao, TEASegundos = abertura.TEASegundos, CodigoErro = abertura.CodigoErro, MensagemErro = abertura.MensagemErro };
        }
    }
}
