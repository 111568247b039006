using System;
using System.Collections.Generic;
using Evvinor.Unidanfe.Enumerations;
using Evvinor.Unidanfe.Services.Email;

namespace Evvinor.Unidanfe.Configurations
{
    /// <summary>
    /// Configuração de uma execução da Unidanfe, gravada em JSON pela biblioteca e lida pelo console.
    /// Valores nulos não são enviados à DLL, que mantém o seu padrão.
    /// </summary>
    public class UnidanfeConfiguration
    {
        /// <summary>Ação a ser realizada</summary>
        public AcoesDLL AcaoDLL { get; set; }

        /// <summary>Gravar o log do processo (saída do console e Evvinor.Unidanfe.Console.err)</summary>
        public bool GravaLogProcesso { get; set; }

        /// <summary>Aguardar o fim do processamento</summary>
        public bool WaitProcess { get; set; }

        #region DF-e

        /// <summary>Arquivo a ser processado: caminho ou o conteúdo XML do documento</summary>
        public string Arquivo { get; set; }
        public string ArquivoAuxiliar { get; set; }
        public string ArquivoEPEC { get; set; }
        public string ArquivoErros { get; set; }
        public bool? AnexarDFe { get; set; }
        public int? AlturaImagemAdicional { get; set; }

        /// <summary>Anexos para enviar por e-mail (no máximo 9)</summary>
        public List<string> Anexos { get; set; }
        public bool? Cancelada { get; set; }

        /// <summary>Comprovantes da operação feita com TEF (no máximo 9)</summary>
        public List<string> ComprovanteTEF { get; set; }
        public string Configuracao { get; set; }
        public int? Copias { get; set; }
        public string CorMarcaDagua { get; set; }
        public bool? Delete { get; set; }
        public string Email { get; set; }
        public string EmailCC { get; set; }
        public string EmailCCO { get; set; }
        public bool? EnviaEmail { get; set; }

        /// <summary>Enviado à DLL como informado (não convertido em 1/0)</summary>
        public int? IgnorarEmailXML { get; set; }
        public string ImagemAdicional { get; set; }
        public string Impressora { get; set; }
        public bool? Imprimir { get; set; }
        public bool? ImprimirApenasComprovanteTEF { get; set; }
        public bool? ImprimirProdutos { get; set; }
        public bool? ImprimirIEEmitente { get; set; }
        public bool? ITT { get; set; }
        public bool? ITTP { get; set; }
        public int? LarguraBobina { get; set; }
        public string Logotipo { get; set; }
        public string NFe { get; set; }
        public string NomePDF { get; set; }
        public string NomeImpressao { get; set; }

        /// <summary>Pasta dos arquivos de configuração; vazia, o console usa a sua própria pasta</summary>
        public string PastaConfiguracao { get; set; }
        public string PastaLocalQRCode { get; set; }
        public string PastaOriginal { get; set; }
        public string PastaPDF { get; set; }
        public int? PosYMarcaDagua { get; set; }
        public string Remetente { get; set; }

        /// <summary>Enviado à DLL como informado</summary>
        public string SaidaErros { get; set; }

        /// <summary>Enviado à DLL como informado (não convertido em 1/0)</summary>
        public int? TextoDiagonal { get; set; }
        public string TextoMarcaDAgua { get; set; }
        public bool? Visualizar { get; set; }
        public string Powered { get; set; }
        public bool? PublicidadeUnidanfe { get; set; }
        public bool? ImprimirDatahoraGeracao { get; set; }
        public bool? ImprimirCampoAssinatura { get; set; }
        public bool? PreencherIdentificacaoEmitente { get; set; }
        public bool? MascararCpfEmitente { get; set; }
        public bool? MascararCpfDestinatario { get; set; }
        public bool? MascararCpfTransportador { get; set; }
        public bool? MascararCpfLocalEntrega { get; set; }
        public bool? MascararCpfLocalRetirada { get; set; }
        public bool? MascararCpfMotorista { get; set; }
        public string MensagemContribuinte { get; set; }

        #endregion

        #region Rotinas de envio de e-mail

        public string EmailRemetente { get; set; }
        public string NomeRemetente { get; set; }
        public string Destinatarios { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string ReplyTo { get; set; }
        public string Assunto { get; set; }

        /// <summary>Data do e-mail; DateTime.MinValue não é enviada</summary>
        public DateTime Data { get; set; }
        public string Texto { get; set; }
        public string SmtpServidor { get; set; }

        /// <summary>Porta SMTP; 0 não é enviada</summary>
        public int SmtpPorta { get; set; }
        public string SmtpConta { get; set; }
        public string SmtpSenha { get; set; }
        public string SmtpHelo { get; set; }
        public bool? SmtpAutenticar { get; set; }
        public bool? SmtpSSL { get; set; }
        public bool? SmtpTLS { get; set; }
        public FormatoRemetente? SmtpFormatoRemetente { get; set; }
        public string SmtpEnderecoResposta { get; set; }
        public int SmtpMaximoEmailsPorHora { get; set; }

        #endregion
    }
}
