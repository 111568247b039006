/*
 * Fetches the download link for a generated DARF. It sends no body to the route that RotaTiquete
 * builds from the request's TiqueteSolicitacao, and it parses the reply with RespostaAACBS.Link.
 * Envio and Result read the state that InicializarServico sets up in the constructors that take
 * content.
 */
using System.Text.Json;
using Evvinor.Business.DFe.Servicos.Interop;
using Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    /// <summary>Consultar link para download do DARF gerado.</summary>
    public class ConsultarLinkDownload : ServicoBase, IInteropService<Xml.AACBS.ConsultarLinkDownload>
    {
        /// <summary>Envio.</summary>
        public Xml.AACBS.ConsultarLinkDownload Envio => LerEnvio<Xml.AACBS.ConsultarLinkDownload>();

        /// <summary>Resultado (padronizado).</summary>
        public Xml.AACBS.RetConsultarLinkDownload Result => LerResultado<Xml.AACBS.RetConsultarLinkDownload>();

        internal override Servico Operacao => Servico.AACBSConsultarLinkDownload;

        /// <summary>
        /// The null body marks a body-less request. The route depends only on TiqueteSolicitacao,
        /// not on a CNPJ.
        /// </summary>
        internal override RetornoAACBSBase ExecutarOperacao() =>
            EnviarFiscal(RotaTiquete(Envio.TiqueteSolicitacao), null, RespostaAACBS.Link);

        /// <summary/>
        public ConsultarLinkDownload() { }

        /// <summary/>
        public ConsultarLinkDownload(Xml.AACBS.ConsultarLinkDownload xml, Configuracao configuracao) { InicializarServico(xml, configuracao); }

        /// <summary/>
        public ConsultarLinkDownload(string conteudoXML, Configuracao configuracao) { InicializarServico(conteudoXML, configuracao); }
    }
}
