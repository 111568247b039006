/*
 * Opens a fiscal-debts query with the AACBS by sending the callback URL to the route with the CNPJ
 * filled in. Unlike the sibling query classes, it hands the reply straight to
 * RespostaAACBS.Abertura instead of mapping it into RetConsultarDebitos here.
 */
using System;
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvinor.Business.DFe.Servicos.Interop;
using Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    /// <summary>Consultar solicitação de débitos fiscais junto ao AACBS.</summary>
    public class ConsultarDebitos : ServicoBase, IInteropService<Xml.AACBS.ConsultarDebitos>
    {
        /// <summary>Envio.</summary>
        public Xml.AACBS.ConsultarDebitos Envio => LerEnvio<Xml.AACBS.ConsultarDebitos>();

        /// <summary>Resultado (padronizado).</summary>
        public Xml.AACBS.RetConsultarDebitos Result => LerResultado<Xml.AACBS.RetConsultarDebitos>();

        internal override Servico Operacao => Servico.AACBSConsultarDebitos;

        internal override RetornoAACBSBase ExecutarOperacao()
        {
            // Envio is read twice in this method, and each read calls LerEnvio again. A null
            // UrlRetorno still yields {"urlRetorno":""}.
            var payload = new JObject { ["urlRetorno"] = Envio.UrlRetorno ?? string.Empty };
            // The result is whatever RespostaAACBS.Abertura returns, not an object built as
            // RetConsultarDebitos in this class.
            return EnviarFiscal(Rota.Replace("{cnpj}", Envio.Cnpj), payload.ToString(Formatting.None), RespostaAACBS.Abertura);
        }

        /// <summary/>
        public ConsultarDebitos() { }

        /// <summary/>
        public ConsultarDebitos(Xml.AACBS.ConsultarDebitos xml, Configuracao configuracao) { InicializarServico(xml, configuracao); }

        /// <summary/>
        public ConsultarDebitos(string conteudoXML, Configuracao configuracao) { InicializarServico(conteudoXML, configuracao); }
    }
}
