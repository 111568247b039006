using System.Net;
using System.Xml;

namespace Evvinor.Business.DFe.Servicos
{
    /// <summary>
    /// Classe base de todos os serviços: o XML de envio, as configurações e o retorno do web
    /// service.
    /// </summary>
    public abstract class ServicoBase
    {
        #region Propriedades

        /// <summary>
        /// Conteúdo do XML de envio.
        /// </summary>
        public XmlDocument ConteudoXML { get; protected set; }

        /// <summary>
        /// XML retornado pelo web service.
        /// </summary>
        public XmlDocument RetornoWSXML { get; protected set; }

        /// <summary>
        /// Texto retornado pelo web service.
        /// </summary>
        public string RetornoWSString { get; protected set; }

        /// <summary>
        /// Configurações do serviço.
        /// </summary>
        public Configuracao Configuracoes { get; protected set; }

        /// <summary>
        /// Status HTTP da última resposta do web service.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; protected set; }

        #endregion Propriedades

        #region Construtores

        /// <summary>
        /// Construtor
        /// </summary>
        protected ServicoBase()
        {
        }

        #endregion Construtores

        #region Métodos

        /// <summary>
        /// Limpa o XML de envio.
        /// </summary>
        protected void LimparConteudoXML() => ConteudoXML = null;

        /// <summary>
        /// Limpa o retorno do web service, inclusive o status HTTP, para que um status antigo não
        /// seja lido como o da execução atual.
        /// </summary>
        protected void LimparRetornoWS()
        {
            RetornoWSXML = null;
            RetornoWSString = null;
            HttpStatusCode = default;
        }

        /// <summary>
        /// Inicializa o serviço com o XML de envio e as configurações; define a configuração do
        /// serviço se ainda não foi definida.
        /// </summary>
        protected void Inicializar(XmlDocument conteudoXML, Configuracao configuracao)
        {
            ConteudoXML = conteudoXML;
            Configuracoes = configuracao;
            if (!Configuracoes.Definida)
            {
                DefinirConfiguracao();
            }
        }

        /// <summary>
        /// Define as configurações do serviço.
        /// </summary>
        protected abstract void DefinirConfiguracao();

        /// <summary>
        /// Valida o XML de envio.
        /// </summary>
        protected abstract void XmlValidar();

        /// <summary>
        /// Valida o conteúdo do XML de envio.
        /// </summary>
        protected abstract void XmlValidarConteudo();

        /// <summary>
        /// Executa o serviço.
        /// </summary>
        public abstract void Executar();

        /// <summary>
        /// Grava o XML de distribuição na pasta informada.
        /// </summary>
        public abstract void GravarXmlDistribuicao(string pasta, string nomeArquivo, string conteudoXML);

        #endregion Métodos
    }
}
