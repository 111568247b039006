using System;
using System.Xml;

namespace Evvinor.Business.DFe.Servicos
{
    /// <summary>
    /// Configurações dos serviços: ambiente, credenciais, proxy e os dados da operação (rota,
    /// verbo e rota de login), carregados por <see cref="Load"/> da configuração embutida.
    /// </summary>
    public class Configuracao
    {
        #region Propriedades

        /// <summary>
        /// Ambiente (Produção ou Homologação).
        /// </summary>
        public TipoAmbiente TipoAmbiente { get; set; }

        /// <summary>
        /// Tipo do documento fiscal eletrônico.
        /// </summary>
        public TipoDFe TipoDFe { get; set; }

        /// <summary>
        /// Serviço que será executado.
        /// </summary>
        public Servico Servico { get; set; }

        /// <summary>
        /// Código da UF do serviço.
        /// </summary>
        public int CodigoUF { get; set; }

        /// <summary>
        /// Versão do schema do XML.
        /// </summary>
        public string SchemaVersao { get; set; }

        /// <summary>
        /// Nome do serviço.
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Nome da UF do serviço.
        /// </summary>
        public string NomeUF { get; set; }

        /// <summary>
        /// Padrão de NFSe do serviço.
        /// </summary>
        public PadraoNFSe PadraoNFSe { get; set; }

        /// <summary>
        /// Descrição do serviço.
        /// </summary>
        public string Descricao { get; set; }

        /// <summary>
        /// Namespace do XML do serviço.
        /// </summary>
        public string TargetNS { get; set; }

        /// <summary>
        /// Content-Type da requisição ao web service.
        /// </summary>
        public string WebContentType { get; set; }

        /// <summary>
        /// O serviço exige certificado digital.
        /// </summary>
        public bool UsaCertificadoDigital { get; set; }

        /// <summary>
        /// URI do web service em uso.
        /// </summary>
        public string RequestURI { get; set; }

        /// <summary>
        /// URI do web service de produção.
        /// </summary>
        public string RequestURIProducao { get; set; }

        /// <summary>
        /// URI do web service de homologação.
        /// </summary>
        public string RequestURIHomologacao { get; set; }

        /// <summary>
        /// URI de login (token) de homologação.
        /// </summary>
        public string RequestURILoginHomologacao { get; set; }

        /// <summary>
        /// URI de login (token) de produção.
        /// </summary>
        public string RequestURILoginProducao { get; set; }

        /// <summary>
        /// Verbo HTTP da API.
        /// </summary>
        public string MetodoAPI { get; set; }

        /// <summary>
        /// Nome da tag do serviço.
        /// </summary>
        public string NomeTagServico { get; private set; }

        /// <summary>
        /// As configurações do serviço já foram definidas.
        /// </summary>
        public bool Definida { get; set; }

        /// <summary>
        /// Buscar a configuração também na pasta base do aplicativo. Esta parte só tem a
        /// configuração embutida no assembly.
        /// </summary>
        public bool BuscarConfiguracaoPastaBase { get; set; }

        /// <summary>
        /// Client ID para autenticação (OAuth).
        /// </summary>
        public string ClientID { get; set; }

        /// <summary>
        /// Client secret para autenticação (OAuth).
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Token Bearer já emitido para o AACBS. Nulo: o serviço se autentica.
        /// </summary>
        public string AACBSToken { get; set; }

        /// <summary>
        /// Tempo limite da comunicação com o web service, em milissegundos.
        /// </summary>
        public int TimeOutWebServiceConnect { get; set; } = 30000;

        /// <summary>
        /// Usar proxy na comunicação.
        /// </summary>
        public bool HasProxy { get; set; }

        /// <summary>
        /// Servidor proxy.
        /// </summary>
        public string ProxyServer { get; set; }

        /// <summary>
        /// Porta do servidor proxy.
        /// </summary>
        public int ProxyPort { get; set; }

        /// <summary>
        /// Detectar o proxy automaticamente.
        /// </summary>
        public bool ProxyAutoDetect { get; set; }

        /// <summary>
        /// Usuário do proxy.
        /// </summary>
        public string ProxyUser { get; set; }

        /// <summary>
        /// Senha do proxy.
        /// </summary>
        public string ProxyPassword { get; set; }

        #endregion Propriedades

        #region Métodos

        /// <summary>
        /// Carrega da configuração embutida a rota de produção, a rota de login e o verbo da
        /// operação do TipoDFe. O servidor das rotas vem da configuração
        /// EVVINOR_&lt;TIPODFE&gt;_SERVIDOR (variável de ambiente, "host:porta").
        /// </summary>
        /// <param name="nome">Nome da operação, por exemplo "ConsultarDebitos"</param>
        public void Load(string nome)
        {
            var documento = new XmlDocument();
            using (var stream = typeof(Configuracao).Assembly.GetManifestResourceStream("Evvinor.Business.DFe.Servicos.Configuracao.xml"))
            {
                documento.Load(stream);
            }
            var servico = documento.DocumentElement[TipoDFe.ToString()]?[nome]
                ?? throw new InvalidOperationException($"{TipoDFe} {nome}: serviço sem configuração.");
            var configuracaoServidor = $"EVVINOR_{TipoDFe}_SERVIDOR".ToUpperInvariant();
            var servidor = Environment.GetEnvironmentVariable(configuracaoServidor);
            if (string.IsNullOrWhiteSpace(servidor))
            {
                throw new InvalidOperationException($"{TipoDFe}: defina o servidor do web service em {configuracaoServidor}.");
            }

            Nome = nome;
            MetodoAPI = servico.GetAttribute("metodo");
            RequestURIProducao = servico.GetAttribute("uri").Replace("{servidor}", servidor);
            RequestURILoginProducao = servico.HasAttribute("login") ? servico.GetAttribute("login").Replace("{servidor}", servidor) : null;
        }

        /// <summary>
        /// Define o nome da tag do serviço.
        /// </summary>
        public void DefinirNomeTagServico(string nome) => NomeTagServico = nome;

        #endregion Métodos
    }
}
