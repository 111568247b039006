using System;
using System.Xml;
using Evvinor.Business.DFe.Servicos.Interop;
using Evvinor.Business.DFe.Utility;
using Evvinor.Business.DFe.Xml.BPe;

namespace Evvinor.Business.DFe.Servicos.BPe
{
    /// <summary>
    /// Consultar status de servi?o
    /// </summary>
    public class StatusServico : ServicoBase, IInteropService<ConsStatServBPe>
    {
        /// <summary>
        /// Definir as configura??es do servi?o
        /// </summary>
        protected override void DefinirConfiguracao()
        {
            // The request XML is parsed on every call, even when the configuration is already
            // defined.
            var consStatServ = new ConsStatServBPe().LerXML<ConsStatServBPe>(ConteudoXML);
            // An already defined configuration keeps its own values. Otherwise the environment and
            // schema version come from the tpAmb and versao of the request XML.
            if (!Configuracoes.Definida)
            {
                Configuracoes.TipoDFe = TipoDFe.BPe;
                Configuracoes.Servico = Servico.BPeStatusServico;
                Configuracoes.TipoAmbiente = consStatServ.TpAmb;
                Configuracoes.SchemaVersao = consStatServ.Versao;
                base.DefinirConfiguracao();
            }
        }

        /// <summary>
        /// Resultado
        /// </summary>
        public RetConsStatServBPe Result => string.IsNullOrWhiteSpace(RetornoWSString) ? new RetConsStatServBPe
        {
            CStat = 0,
            XMotivo = "Ocorreu uma falha ao tentar criar o objeto a partir do XML retornado da SEFAZ."
        }
        : XMLUtility.Deserializar<RetConsStatServBPe>(RetornoWSXML);
        #region Construtores

        /// <summary>
        /// Construtor
        /// </summary>
        public StatusServico() : base()
        {
        }

        /// <summary>
        /// Permite realizar a consulta do status do servi?o
        /// </summary>
        /// <param name="consStatServBPe">Informa??es do XML</param>
        /// <param name="configuracao">Configura??es</param>
        public StatusServico(ConsStatServBPe consStatServBPe, Configuracao configuracao) : this()
        {
            // The configuration is checked first, so a null configuration is reported even when
            // the XML argument is also null.
            if (configuracao == null)
            {
                throw new ArgumentNullException(nameof(configuracao));
            }

            // A null request throws before any XML is generated or passed to Inicializar.
            Inicializar(consStatServBPe?.GerarXML() ?? throw new ArgumentNullException(nameof(consStatServBPe)), configuracao);
        }
        /// <summary>
        /// Permite realizar a consulta do status do servi?o
        /// </summary>
        /// <param name="conteudoXML">Informa??es do XML em string</param>
        /// <param name="configuracao">Configura??es</param>
        public StatusServico(string conteudoXML, Configuracao configuracao) : this()
        {
            if (configuracao == null)
            {
                throw new ArgumentNullException(nameof(configuracao));
            }
            var consStatServBPe = new XmlDocument();
            // Malformed text makes LoadXml throw before the service is initialized.
            consStatServBPe.LoadXml(conteudoXML);
            Inicializar(consStatServBPe, configuracao);
        }

        #endregion Construtores

        /// <summary>
        /// Grava os dados do retorno do WebService no XML no caso de servi?os do tipo distribui??o.
        /// </summary>
        /// <param name="pasta">Caminho da pasta (diret?rio) onde o XML dever? ser salvo</param>
        /// <param name="nomeArquivo">Nome do arquivo onde o conte?do do XML dever? ser salvo.</param>
        /// <param name="conteudoXML">Conte?do do xml que ser? salvo no HD.</param>
        public override void GravarXmlDistribuicao(string pasta, string nomeArquivo, string conteudoXML)
        {
            try
            {
                // The status query has no distribution XML, so this override always ends in an
                // exception and writes nothing.
                throw new Exception("Não existe XML de distribuição para consulta status do serviço.");
            }
            catch (Exception ex)
            {
                Evvinor.Exceptions.ThrowHelper.Instance.Throw(ex);
            }
        }
    }
}
