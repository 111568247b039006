using System;
using System.Net;
using Evvinor.Business.DFe.Servicos.Interop;
using Evvinor.Business.DFe.Xml.AACBS;
using XmlAACBS = Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    /// <summary>
    /// Exceção com os códigos seguros do OAuth sem material do token.
    /// </summary>
    public sealed class AACBSAutenticacaoException : InvalidOperationException
    {
        /// <summary>
        /// Código textual padronizado do OAuth, quando registrado.
        /// </summary>
        public string CodigoOAuth { get; }

        /// <summary>
        /// Status HTTP recebido.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; }

        /// <summary>
        /// The message is fixed and holds no token material.
        /// </summary>
        internal AACBSAutenticacaoException(
            string codigoOAuth,
            HttpStatusCode httpStatusCode)
            : base("AACBS: autenticação sem token Bearer utilizável.")
        {
            // Only the six standard OAuth token error codes are kept. Any other server text leaves
            // CodigoOAuth null, so arbitrary response content never travels with the exception.
            if (codigoOAuth == "invalid_request"
                || codigoOAuth == "invalid_client"
                || codigoOAuth == "invalid_grant"
                || codigoOAuth == "unauthorized_client"
                || codigoOAuth == "unsupported_grant_type"
                || codigoOAuth == "invalid_scope")
            {
                CodigoOAuth = codigoOAuth;
            }

            // The HTTP status is always kept, even when the OAuth code is discarded.
            HttpStatusCode = httpStatusCode;
        }
    }

    /// <summary>
    /// Solicitar o token de autenticação.
    /// </summary>
    public class Autenticar : ServicoBase, IInteropService<XmlAACBS.Autenticar>
    {
        /// <summary>
        /// XML enviado para a SEFAZ.
        /// </summary>
        public XmlAACBS.Autenticar Envio => LerEnvio<XmlAACBS.Autenticar>();

        internal override Servico Operacao { get; } = Servico.AACBSAutenticar;

        /// <summary>
        /// Resultado da solicitação do token.
        /// </summary>
        public RetAutenticar Result => LerResultado<RetAutenticar>();

        /// <summary>
        /// Unlike BaixarArquivoRetorno, this operation passes no Envio to the call it makes.
        /// </summary>
        internal override RetornoAACBSBase ExecutarOperacao() => ObterAutenticacao();

        public Autenticar()
        {
        }

        public Autenticar(XmlAACBS.Autenticar xml, Configuracao configuracao)
        {
            InicializarServico(xml, configuracao);
        }

        public Autenticar(string conteudoXML, Configuracao configuracao)
        {
            InicializarServico(conteudoXML, configuracao);
        }
    }

    /// <summary>
    /// Baixar o arquivo de retorno.
    /// </summary>
    public class BaixarArquivoRetorno : ServicoBase, IInteropService<XmlAACBS.BaixarArquivoRetorno>
    {
        /// <summary>
        /// XML enviado para a SEFAZ.
        /// </summary>
        public XmlAACBS.BaixarArquivoRetorno Envio => LerEnvio<XmlAACBS.BaixarArquivoRetorno>();

        internal override Servico Operacao { get; } = Servico.AACBSBaixarArquivoRetorno;

        /// <summary>
        /// Resultado do download do arquivo de retorno.
        /// </summary>
        public RetBaixarArquivoRetorno Result => LerResultado<RetBaixarArquivoRetorno>();

        internal override RetornoAACBSBase ExecutarOperacao() => Baixar(Envio);

        public BaixarArquivoRetorno()
        {
        }

        public BaixarArquivoRetorno(XmlAACBS.BaixarArquivoRetorno xml, Configuracao configuracao)
        {
            InicializarServico(xml, configuracao);
        }

        public BaixarArquivoRetorno(string conteudoXML, Configuracao configuracao)
        {
            InicializarServico(conteudoXML, configuracao);
        }
    }
}
