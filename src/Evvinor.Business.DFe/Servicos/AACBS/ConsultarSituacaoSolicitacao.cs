/*
 * Queries the current state of a request by its TiqueteSolicitacao. It sends a body-less call to
 * the route that RotaTiquete builds and reads the reply with RespostaAACBS.Situacao. Envio and
 * Result read state that InicializarServico sets from the constructor arguments.
 */
using System.Text.Json;
using Evvinor.Business.DFe.Servicos.Interop;
using Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    /// <summary>Consultar a situação atual da solicitação do tiquete.</summary>
    public class ConsultarSituacaoSolicitacao : ServicoBase, IInteropService<Xml.AACBS.ConsultarSituacaoSolicitacao>
    {
        /// <summary>Envio.</summary>
        public Xml.AACBS.ConsultarSituacaoSolicitacao Envio => LerEnvio<Xml.AACBS.ConsultarSituacaoSolicitacao>();

        /// <summary>Resultado (padronizado).</summary>
        public Xml.AACBS.RetConsultarSituacaoSolicitacao Result => LerResultado<Xml.AACBS.RetConsultarSituacaoSolicitacao>();

        internal override Servico Operacao => Servico.AACBSConsultarSituacaoSolicitacao;

        /// <summary>
        /// A null body means nothing is serialized. The route comes only from TiqueteSolicitacao,
        /// with no CNPJ substitution.
        /// </summary>
        internal override RetornoAACBSBase ExecutarOperacao() =>
            EnviarFiscal(RotaTiquete(Envio.TiqueteSolicitacao), null, RespostaAACBS.Situacao);

        /// <summary/>
        public ConsultarSituacaoSolicitacao() { }

        /// <summary/>
        public ConsultarSituacaoSolicitacao(Xml.AACBS.ConsultarSituacaoSolicitacao xml, Configuracao configuracao) { InicializarServico(xml, configuracao); }

        /// <summary/>
        public ConsultarSituacaoSolicitacao(string conteudoXML, Configuracao configuracao) { InicializarServico(conteudoXML, configuracao); }
    }
}
