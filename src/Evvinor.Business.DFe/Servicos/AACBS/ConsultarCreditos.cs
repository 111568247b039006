/*
 * Opens a credits query with the AACBS. ExecutarOperacao sends a one-field JSON body with the
 * callback URL to the route with the CNPJ filled in, and LerAbertura maps the reply into a
 * RetConsultarCreditos. Envio and Result read state that the content-taking constructors set up
 * through InitializarServico.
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
    /// <summary>Consultar solicitação de créditos junto ao AACBS.</summary>
    public class ConsultarCreditos : ServicoBase, IInteropService<Xml.AACBS.ConsultarCreditos>
    {
        /// <summary>Envio.</summary>
        public Xml.AACBS.ConsultarCreditos Envio => LerEnvio<Xml.AACBS.ConsultarCreditos>();

        /// <summary>Resultado.</summary>
        public Xml.AACBS.RetConsultarCreditos Result => LerResultado<Xml.AACBS.RetConsultarCreditos>();

        internal override Servico Operacao => Servico.AACBSConsultarCreditos;

        /// <summary/>
        public ConsultarCreditos() { }

        /// <summary/>
        public ConsultarCreditos(Xml.AACBS.ConsultarCreditos xml, Configuracao configuracao) { InicializarServico(xml, configuracao); }

        /// <summary/>
        public ConsultarCreditos(string conteudoXML, Configuracao configuracao) { InicializarServico(conteudoXML, configuracao); }

        internal override RetornoAACBSBase ExecutarOperacao()
        {
            // Envio calls LerEnvio on every access, so it is read once into a local.
            var envio = Envio;
            // A null UrlRetorno is sent as an empty string, so the key is always present, e.g.
            // {"urlRetorno":""}.
            var payload = new JObject { ["urlRetorno"] = envio.UrlRetorno ?? string.Empty };
            // Formatting.None gives compact JSON; if Cnpj is null, string.Replace removes the
            // {cnpj} placeholder.
            return EnviarFiscal(Rota.Replace("{cnpj}", envio.Cnpj), payload.ToString(Formatting.None), LerAbertura);
        }

        /// <summary>
        /// Reuses the shared opening parser and copies only its four fields into this operation's
        /// own result type.
        /// </summary>
        private static Xml.AACBS.RetConsultarCreditos LerAbertura(JsonElement json, HttpStatusCode status)
        {
            var abertura = RespostaAACBS.Abertura(json, status);
            return new Xml.AACBS.RetConsultarCreditos { TiqueteSolicitacao = abertura.TiqueteSolicitacao, TEASegundos = abertura.TEASegundos, CodigoErro = abertura.CodigoErro, MensagemErro = abertura.MensagemErro };
        }
    }
}
