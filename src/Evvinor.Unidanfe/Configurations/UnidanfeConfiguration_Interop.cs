using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evvinor.Unidanfe.Adapter;
using Evvinor.Unidanfe.Enumerations;
using Evvinor.Unidanfe.Services.Email;

namespace Evvinor.Unidanfe.Configurations
{
    /// <summary>
    // Classe de configuração para o componente
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Evvinor.Unidanfe.Configurations.UnidanfeConfiguration")]
    [ComVisible(true)]
    public class UnidanfeConfiguration_Interop
    {
        /// <summary>
        /// Ação a ser realizada
        /// </summary>
        public object AcaoDLL { get; set; }

        /// <summary>
        /// Anexar DF-e
        /// </summary>
        public object AnexarDFe { get; set; }

        /// <summary>
        /// Altura da Imagem Adicional
        /// </summary>
        public object AlturaImagemAdicional { get; set; }

        /// <summary>
        /// Anexos para enviar por e-mail
        /// </summary>
        public List<string> Anexos { get; set; }

        /// <summary>
        /// Arquivo a ser processado, com conteúdo em XML
        /// </summary>
        public string Arquivo { get; set; }

        /// <summary>
        /// Arquivo auxiliar do DANFE
        /// </summary>
        public string ArquivoAuxiliar { get; set; }

        /// <summary>
        /// Arquivo do EPEC
        /// </summary>
        public string ArquivoEPEC { get; set; }

        /// <summary>
        /// Local onde será salvo o arquivo em caso de ocorrer algum erro, geralmente o arquivo de erro será salvo em um arquivo .txt
        /// </summary>
        public string ArquivoErros { get; set; }

        /// <summary>
        /// Indicar se a NFe está cancelada
        /// </summary>
        public object Cancelada { get; set; }

        /// <summary>
        /// Comprovantes da operação feita com TEF
        /// </summary>
        public List<string> ComprovanteTEF { get; set; }

        /// <summary>
        /// Arquivo de configuração a ser utilizado
        /// </summary>
        public string Configuracao { get; set; }

        /// <summary>
        /// Cópia a imprimir
        /// </summary>
        public object Copias { get; set; }

        /// <summary>
        /// Cor da marca d'água a ser utilizado
        /// </summary>
        public string CorMarcaDagua { get; set; }

        /// <summary>
        /// Delete
        /// </summary>
        public object Delete { get; set; }

        /// <summary>
        /// Email de envio do e-mail
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// E-mail para envio de cópia
        /// </summary>
        public string EmailCC { get; set; }

        /// <summary>
        /// E-mail de cópia oculta
        /// </summary>
        public string EmailCCO { get; set; }

        /// <summary>
        /// Configurar se vai enviar via e-mail ou não
        /// </summary>
        public object EnviaEmail { get; set; }

        /// <summary>
        /// Ignorar ID do XML na pasta Email que causa problema no protocolo na hora gerar o DANFE
        /// </summary>
        public object IgnorarEmailXML { get; set; }

        /// <summary>
        /// Imagem adicional a ser incluída no DANFE
        /// </summary>
        public string ImagemAdicional { get; set; }

        /// <summary>
        /// Selecionar Impressora
        /// </summary>
        public string Impressora { get; set; }

        /// <summary>
        /// Imprimir
        /// </summary>
        public object Imprimir { get; set; }

        /// <summary>
        /// Imprimir apenas os comprovantes de operações com TEF
        /// </summary>
        public object ImprimirApenasComprovanteTEF { get; set; }

        /// <summary>
        /// Imprimir produtos
        /// </summary>
        public object ImprimirProdutos { get; set; }

        /// <summary>
        /// Imprimir o número da Inscrição Estadual do emitente
        /// </summary>
        public object ImprimirIEEmitente { get; set; }

        /// <summary>
        /// Imprimir dados da transportadora completa (Informando nome da empresa, endereço)
        /// </summary>
        public object ITT { get; set; }

        /// <summary>
        /// Imprimir número da tabela de preço
        /// </summary>
        public object ITTP { get; set; }

        /// <summary>
        /// Largura da bobina da térmica
        /// </summary>
        public object LarguraBobina { get; set; }

        /// <summary>
        /// Logotipo
        /// </summary>
        public string Logotipo { get; set; }

        /// <summary>
        /// Conteúdo do XML do DANFE em caso de Nota Fiscal Eletrônica de Produto, independente se é de entrada ou saída
        /// </summary>
        public string NFe { get; set; }

        /// <summary>
        /// Nome do arquivo PDF quando informado a propriedade MainInterop.PastaPDF, se não ser informado será usado o próprio nome do XML como arquivos PDF
        /// </summary>
        public string NomePDF { get; set; }

        /// <summary>
        /// Nome da impressão no momento de enviar para impressora
        /// </summary>
        public string NomeImpressao { get; set; }

        /// <summary>
        /// Pasta onde encontra-se o arquivo de configuração
        /// </summary>
        public string PastaConfiguracao { get; set; }

        /// <summary>
        /// Pasta onde será escrito o QRCode que será anexado no PDF do DANFE, geralmente esta pasta é Uninfe\\[EMPRESA]\\QRCode
        /// </summary>
        public string PastaLocalQRCode { get; set; }

        /// <summary>
        /// Pasta original
        /// </summary>
        public string PastaOriginal { get; set; }

        /// <summary>
        /// Pasta onde será salvo o arquivo PDF gerado durante o processamento do DANFE
        /// </summary>
        public string PastaPDF { get; set; }

        /// <summary>
        /// Posição Y da marca d'água (Tem criar o campo no arquivo de configuração na seção MarcaDAgua)
        /// </summary>
        public object PosYMarcaDagua { get; set; }

        /// <summary>
        /// Nós informamos apenas na hora de realizar o envio de e-mail
        /// </summary>
        public string Remetente { get; set; }

        /// <summary>
        /// Onde deseja salvar os erros
        /// </summary>
        public object SaidaErros { get; set; }

        /// <summary>
        /// Escrever a marca d'água na diagonal
        /// </summary>
        public object TextoDiagonal { get; set; }

        /// <summary>
        /// Texto da marca d'água
        /// </summary>
        public string TextoMarcaDAgua { get; set; }

        /// <summary>
        /// Exibir o PDF na tela ou não (Como padrão é exibir na tela pois faz parte da rotina de geração do PDF, pra ele não exibir na tela você deve escrever o texto "False" quando for informar o valor, desta forma independente do DUF.ini conter "Visualizar = 1" mesmo assim vai considerar a opção False indicada aqui na rotina)
        /// </summary>
        public bool? Visualizar { get; set; }

        #region Rotinas de envio de e-mail

        /// <summary>
        /// These e-mail properties are copied by name into UnidanfeConfiguration like every other
        /// writable property, so each name here must match a writable property on the target or the
        /// adapter's lookup fails.
        /// </summary>
        public string EmailRemetente { get; set; }
        public string NomeRemetente { get; set; }
        public string Destinatarios { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string ReplyTo { get; set; }
        public string Assunto { get; set; }

        /// <summary>
        /// The default is captured when this object is created, not when the e-mail is sent; a
        /// caller that keeps one instance for several sends reuses the same timestamp unless it
        /// assigns Data itself.
        /// </summary>
        public DateTime Data { get; set; } = DateTime.Now;
        public string Texto { get; set; }
        public string SmtpServidor { get; set; }
        /// <summary>
        /// Typed as object so COM callers can pass a number or a string; the adapter parses it
        /// through its text form, so "587" and 587 both become 587, while text that does not parse
        /// becomes null.
        /// </summary>
        public object SmtpPorta { get; set; }
        public string SmtpConta { get; set; }
        /// <summary>
        /// Formato do Remetente
        /// </summary>
        public object SmtpFormatoRemetente { get; set; } = FormatoRemetente.SELF;
        /// <summary>
        /// Read as a boolean by parsing its text, so only "True" or "False" in any letter case
        /// count; "1", "0", "Sim" or an empty value become null rather than true or false.
        /// </summary>
        public object SmtpAutenticar { get; set; }
        public object SmtpSSL { get; set; }
        public object SmtpTLS { get; set; }
        public string SmtpSenha { get; set; }
        public string SmtpHelo { get; set; }
        /// <summary>
        /// Aguardar até que seja concluído o envio dos e-mails
        /// </summary>
        public object WaitProcess { get; set; }

        #endregion

        /// <summary>
        /// Adicionar comprovantes TEF
        /// </summary>
        /// <param name="item"></param>
        public void AddComprovanteTEF(string item)
        {
            // The lists start out null, so these helpers create them on first use; callers from
            // COM can then add items one at a time without building a .NET list themselves.
            if(ComprovanteTEF == null)
            {
                ComprovanteTEF = new List<string>();
            }

            // Duplicates are kept in the order added; nothing here removes repeated receipts.
            ComprovanteTEF.Add(item);
        }

        /// <summary>
        /// Adicionar anexos
        /// </summary>
        /// <param name="item"></param>
        public void AddAnexos(string item)
        {
            // Same lazy creation as ComprovanteTEF, so an object that never receives an attachment
            // keeps Anexos null and the adapter also passes null on.
            if (Anexos == null)
            {
                Anexos = new List<string>();
            }

            Anexos.Add(item);
        }
    }
}
