using System;
using System.IO;
using System.Text;
using Evvinor.Business.DFe.Validator;
using Evvinor.Exceptions;

namespace Evvinor.Business.DFe.Servicos.BPe
{
    /// <summary>
    /// Classe base dos servi?os do BPe
    /// </summary>
    public abstract class ServicoBase : Servicos.ServicoBase
    {
        #region Protected Constructors

        /// <summary>
        /// Construtor
        /// </summary>
        protected ServicoBase() : base()
        {
        }

        #endregion Protected Constructors

        #region Protected Methods

        /// <summary>
        /// Definir os dados do XML que ser?o utilizados no servi?o
        /// </summary>
        protected override void DefinirConfiguracao()
        {
            // TipoDFe is set before loading so the BPe type is in place when Load runs. Load takes
            // the runtime class name, so each concrete service loads its own entry, and renaming a
            // subclass changes which entry is read.
            Configuracoes.TipoDFe = TipoDFe.BPe;
            Configuracoes.Load(GetType().Name);
        }

        /// <summary>
        /// Validar o XML
        /// </summary>
        protected override void XmlValidar()
        {
            // Service-specific content checks run before schema validation, so their exceptions
            // surface first.
            XmlValidarConteudo();

            #region Validar o XML

            //Validar o XML utilizando a estrutura do WebService
            var validar = ValidarXMLCentralizado();
            if (!validar.Validado)
            {
                // A schema failure stops the service here, and the validator's message is carried
                // in the exception.
                throw new ValidarXMLException(validar.MensagemRetorno);
            }

            #endregion Validar o XML
        }

        /// <summary>
        /// Valida??es particulares de cada servi?o dever?o ser feitas neste m?todo.
        /// </summary>
        protected override void XmlValidarConteudo()
        {
        }

        /// <summary>
        /// Realizar a execu??o do servi?o
        /// </summary>
        public override void Executar()
        {
            base.Executar();
        }

        /// <summary>
        /// Grava os dados do retorno do WebService no XML no caso de servi?os do tipo distribui??o.
        /// </summary>
        /// <param name="pasta">Caminho da pasta (diret?rio) onde o XML dever? ser salvo</param>
        /// <param name="nomeArquivo">Nome do arquivo onde o conte?do do XML dever? ser salvo.</param>
        /// <param name="conteudoXML">Conte?do do xml que ser? salvo no HD.</param>
        public override void GravarXmlDistribuicao(string pasta, string nomeArquivo, string conteudoXML)
        {
            StreamWriter arq = null;
            try
            {
                // File.CreateText replaces any existing file of the same name and writes UTF-8
                // without a byte-order mark.
                arq = File.CreateText(Path.Combine(pasta, nomeArquivo));
                arq.Write(conteudoXML);
            }
            finally
            {
                // Closing in finally releases the file handle even when Write throws.
                arq?.Close();
            }
        }

        /// <summary>
        /// Grava (escreve) o XML no stream informado
        /// </summary>
        /// <param name="stream">Stream onde ser? adicionado o XML</param>
        /// <param name="value">XML a ser gravado</param>
        /// <param name="encoding">Encoding usado para codificar o XML em bin?rio</param>
        public virtual void GravarXmlDistribuicao(Stream stream, string value, Encoding encoding = null)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            else if (string.IsNullOrEmpty(value))
            {
                // An empty string is rejected as well as null, so an empty payload is never
                // written.
                throw new ArgumentNullException(nameof(value));
            }
            if (encoding == null)
            {
                // Encoding.UTF8.GetBytes emits no byte-order mark, so only the XML text itself is
                // written.
                encoding = Encoding.UTF8;
            }

            var buffer = encoding.GetBytes(value);
            stream.Write(buffer, 0, buffer.Length);
            // The caller's stream is closed here and cannot be reused after this call.
            stream.Close();
        }

        #endregion Protected Methods
    }
}
