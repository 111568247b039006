/*
 * Requests DARF generation for the acquirer. Each entry in Envio.Solicitacoes becomes one object
 * in a JSON array, which is posted to the route with the CNPJ filled in and parsed by
 * RespostaAACBS.DarfAdquirente.
 */
using System;
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvinor.Business.DFe.Servicos.Interop;
using Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    /// <summary>Gerar DARF dos tributos apurados a recolher, adquirente (solicitação).</summary>
    public class GerarDarfAdquirente : ServicoBase, IInteropService<Xml.AACBS.GerarDarfAdquirente>
    {
        /// <summary>Envio.</summary>
        public Xml.AACBS.GerarDarfAdquirente Envio => LerEnvio<Xml.AACBS.GerarDarfAdquirente>();

        /// <summary>Resultado.</summary>
        public Xml.AACBS.RetGerarDarfAdquirente Result => LerResultado<Xml.AACBS.RetGerarDarfAdquirente>();

        internal override Servico Operacao => Servico.AACBSGerarDarfAdquirente;

        internal override RetornoAACBSBase ExecutarOperacao()
        {
            var envio = Envio;
            // The body is a top-level JSON array, not an object; empty Solicitacoes sends "[]".
            var itens = new JArray();
            // A null Solicitacoes throws NullReferenceException here.
            foreach (var s in envio.Solicitacoes)
            {
                var item = new JObject { ["chaveDFE"] = s.ChaveDFE, ["opcaoPagamento"] = s.OpcaoPagamento };
                // The match is exact and case-sensitive. For "PAGAMENTO_PARCIAL", ValorDarfParcial
                // must have a value or .Value throws InvalidOperationException; other options omit
                // the key, e.g. {"chaveDFE":"…","opcaoPagamento":"PAGAMENTO_INTEGRAL"}.
                if (s.OpcaoPagamento == "PAGAMENTO_PARCIAL") item["valorDarfParcial"] = s.ValorDarfParcial.Value;
                itens.Add(item);
            }
            return EnviarFiscal(Rota.Replace("{cnpj}", envio.Cnpj), itens.ToString(Formatting.None), RespostaAACBS.DarfAdquirente);
        }

        /// <summary/>
        public GerarDarfAdquirente() { }

        /// <summary/>
        public GerarDarfAdquirente(Xml.AACBS.GerarDarfAdquirente xml, Configuracao configuracao) { InicializarServico(xml, configuracao); }

        /// <summary/>
        public GerarDarfAdquirente(string conteudoXML, Configuracao configuracao) { InicializarServico(conteudoXML, configuracao); }
    }
}
