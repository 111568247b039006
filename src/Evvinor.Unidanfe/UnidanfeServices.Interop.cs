using Evvinor.Unidanfe.Adapter;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Enumerations;
using System.Runtime.InteropServices;
namespace Evvinor.Unidanfe
{
    /// <summary>
    /// Serviços do pacote Evvinor.Unidanfe.dll
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Evvinor.Unidanfe.UnidanfeServices")]
    [ComVisible(true)]
    public class UnidanfeServices_Interop
    {
        #region Public Properties

        /// <summary>
        /// Iniciar a adição do XML na fila de processamento (Na execução dos testes, a variável mockTest == true isso evita de sempre adicionar na fila somente quando o componente está sendo executado pelo sistema)
        /// </summary>
        public bool Initialized => UnidanfeServices.Initialized;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Configurar o serviço na pasta informada, útil para algumas situações, testes por exemplo.
        /// </summary>
        /// <param name="directory">Diretório de trabalho onde encontra-se a configuração, arquivos auxiliares, PDF e assim por diante</param>
        public void ConfigureService(string directory) => UnidanfeServices.ConfigureService(directory);

        /// <summary>
        /// Processar o DANFE
        /// </summary>
        /// <param name="configuration">Configurações gerais informadas através de um objeto da classe UnidanfeConfiguration onde você deve informar o que deseja e como deseja o DANFE</param>
        public void Execute([MarshalAs(UnmanagedType.IDispatch)] UnidanfeConfiguration_Interop configuration) => UnidanfeServices.Execute(ConfigurationAdapter.Adapt(configuration), AcoesDLL.Dfe);

        /// <summary>
        /// Enviar e-mail passando as definições de configurações na classe de configurações
        /// </summary>
        /// <param name="configuration">Configurações gerais para envio do e-mail</param>
        public void EnviarEmail(UnidanfeConfiguration configuration) => UnidanfeServices.EnviarEmail(configuration);

        /// <summary>
        /// Executar o serviço de e-mail na pasta atual do executável
        /// </summary>
        public void DisparaEmail() => UnidanfeServices.DisparaEmail();

        /// <summary>
        /// Executar o serviço de e-mail na pasta de configuração informada
        /// </summary>
        /// <param name="pastaConfiguracao">Pasta de origem do serviço a ser executado</param>
        public void DisparaEmailPastaConfig(string pastaConfiguracao) => UnidanfeServices.DisparaEmail(pastaConfiguracao);

        /// <summary>
        /// Mostrar a tela de configuração na pasta atual do executável
        /// </summary>
        public void ShowConfigurationScreen() => UnidanfeServices.ShowConfigurationScreen();

        /// <summary>
        /// Mostrar a tela de configuração da pasta informada
        /// </summary>
        /// <param name="pastaConfiguracao">Pasta de origem da tela de configuração</param>
        public void ShowConfigurationScreenPastaConfig(string pastaConfiguracao) => UnidanfeServices.ShowConfigurationScreen(pastaConfiguracao);

        /// <summary>
        /// Mostrar a tela de envio de e-mail
        /// </summary>
        public void ShowEmailScreen() => UnidanfeServices.ShowEmailScreen("");

        /// <summary>
        /// Mostrar a tela de envio de e-mail e informar a pasta de onde se tratar para pegar a configuração
        /// </summary>
        /// <param name="pastaConfiguracao">Pasta onde contém as configurações</param>
        public void ShowEmailScreenPastaConfig(string pastaConfiguracao) => UnidanfeServices.ShowEmailScreen(pastaConfiguracao);

        /// <summary>
        /// Mostrar a tela informando os dados do software house (Solicitar chave de liberação)
        /// </summary>
        public void ShowLicencaScreen() => UnidanfeServices.ShowLicencaScreen("");

        /// <summary>
        /// Mostrar a tela informando os dados do software house (Solicitar chave de liberação) informando o local onde gravar as propriedades
        /// </summary>
        /// <param name="pastaConfiguracao">Local onde será salvo as informações digitadas do cliente</param>
        public void ShowLicencaScreenPastaConfig(string pastaConfiguracao) => UnidanfeServices.ShowLicencaScreen(pastaConfiguracao);

        #endregion Public Methods
    }
}
