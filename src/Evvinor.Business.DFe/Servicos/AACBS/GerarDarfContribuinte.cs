/*
 * Requests DARF generation for the taxpayer. It builds one JSON object with pa and opcaoPagamento,
 * plus valorDarfParcial only for partial payment, posts it to the route with the CNPJ filled in,
 * and parses the reply with RespostaAACBS.DarfContribuinte.
 */
using System;
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvinor.Business.DFe.Servicos.Interop;
using Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    /// <summary>Gerar DARF dos tributos apurados a recolher, contribuinte (solicitação).</summary>
    public class GerarDarfContribuinte : ServicoBase, IInteropService<Xml.AACBS.GerarDarfContribuinte>
    {
        /// <summary>Envio.</summary>
        public Xml.AACBS.GerarDarfContribuinte Envio => LerEnvio<Xml.AACBS.GerarDarfContribuinte>();

        /// <summary>Resultado.</summary>
        public Xml.AACBS.RetGerarDarfContribuinte Result => LerResultado<Xml.AACBS.RetGerarDarfContribuinte>();

        internal override Servico Operacao => Servico.AACBSGerarDarfContribuinte;

        internal override RetornoAACBSBase ExecutarOperacao()
        {
            var envio = Envio;
            // Pa and OpcaoPagamento are always sent, even when null.
            var payload = new JObject { ["pa"] = envio.Pa, ["opcaoPagamento"] = envio.OpcaoPagamento };
            // The exact, case-sensitive match "PAGAMENTO_PARCIAL" requires ValorDarfParcial to be
            // set, since .Value throws when it is null. Other options leave the key out.
            if (envio.OpcaoPagamento == "PAGAMENTO_PARCIAL") payload["valorDarfParcial"] = envio.ValorDarfParcial.Value;
            return EnviarFiscal(Rota.Replace("{cnpj}", envio.Cnpj), payload.ToString(Formatting.None), RespostaAACBS.DarfContribuinte);
        }

        /// <summary/>
        public GerarDarfContribuinte() { }

        /// <summary/>
        public GerarDarfContribuinte(Xml.AACBS.GerarDarfContribuinte xml, Configuracao configuracao) { InicializarServico(xml, configuracao); }

        /// <summary/>
        public GerarDarfContribuinte(string conteudoXML, Configuracao configuracao) { InicializarServico(conteudoXML, configuracao); }
    }
}
