/*
 * Turns a UnidanfeConfiguration into named DLL parameters for document actions. Each field is
 * checked on its own and sent with one UnidanfeDLL.SetParameter call only when it passes its
 * check: non-null for most fields, positive for the two SMTP counts, non-blank for
 * MensagemContribuinte. Nullable flags go as 1 or 0, list fields go as numbered parameters capped
 * at nine entries, and the other values go unconverted, except the SMTP port, which goes as text.
 * InitDLL calls this after the DLL is initialized and PastaConfiguracao and PastaOriginal are
 * already set. The class keeps no state of its own.
 */
using System;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Console.Actions.Contract;

namespace Evvinor.Unidanfe.Console.Actions
{
    /// <summary>
    /// Ação DFE
    /// </summary>
    internal class DFEAction : IAction
    {
        /// <summary>
        /// Null fields produce no call at all, so a configuration whose fields are all null or
        /// unset sends nothing from this method.
        /// </summary>
        public void Initialize(UnidanfeConfiguration configuration)
        {
            // A null or empty Anexos list sends no attachment parameters.
            if (configuration.Anexos != null && configuration.Anexos.Count > 0)
            {
                for (var i = 0; i < configuration.Anexos.Count; i++)
                {
                    // With twelve entries, indexes 0 to 8 are sent and the loop stops at index 9,
                    // so the last three are dropped without any error.
                    if (i > 8) //Considerando que 9 é a quantidade maxima de anexos permitido pelo DFE
                    {
                        break;
                    }
                    else
                    {
                        // Parameter names are one-based: index 0 becomes Anexo1 and index 8
                        // becomes Anexo9.
                        UnidanfeDLL.SetParameter($"Anexo{i + 1}", configuration.Anexos[i]);
                    }
                }
            }

            if (configuration.AnexarDFe != null)
            {
                // True maps to 1 and false to 0; null never reaches here because of the check
                // above. Every flag below uses the same mapping.
                UnidanfeDLL.SetParameter("AnexarDFe", configuration.AnexarDFe == true ? 1 : 0);
            }

            if (configuration.AlturaImagemAdicional != null)
            {
                // Sent as-is, with no conversion, like the other non-flag values unless noted.
                UnidanfeDLL.SetParameter("AlturaImagemAdicional", configuration.AlturaImagemAdicional);
            }

            if (configuration.Arquivo != null)
            {
                UnidanfeDLL.SetParameter("Arquivo", configuration.Arquivo);
            }

            if (configuration.ArquivoAuxiliar != null)
            {
                UnidanfeDLL.SetParameter("ArquivoAuxiliar", configuration.ArquivoAuxiliar);
            }

            if (configuration.ArquivoEPEC != null)
            {
                UnidanfeDLL.SetParameter("ArquivoEPEC", configuration.ArquivoEPEC);
            }

            if (configuration.ArquivoErros != null)
            {
                UnidanfeDLL.SetParameter("ArquivoErros", configuration.ArquivoErros);
            }

            if (configuration.Cancelada != null)
            {
                UnidanfeDLL.SetParameter("Cancelada", configuration.Cancelada == true ? 1 : 0);
            }

            // TEF receipts follow the attachment rule: at most nine, named ComprovanteTEF1 to
            // ComprovanteTEF9, with extras dropped.
            if (configuration.ComprovanteTEF != null && configuration.ComprovanteTEF.Count > 0)
            {
                for (var i = 0; i < configuration.ComprovanteTEF.Count; i++)
                {
                    // Same cutoff as the attachment loop: index 9 and beyond are never read.
                    if (i > 8) //Considerando que 9 é a quantidade maxima de ComprovanteTEF permitido pelo DFE
                    {
                        break;
                    }
                    else
                    {
                        UnidanfeDLL.SetParameter($"ComprovanteTEF{i + 1}", configuration.ComprovanteTEF[i]);
                    }
                }
            }

            if (configuration.Configuracao != null)
            {
                UnidanfeDLL.SetParameter("Configuracao", configuration.Configuracao);
            }

            if (configuration.Copias != null)
            {
                // No range check is made here, so whatever value Copias holds is sent unchanged.
                UnidanfeDLL.SetParameter("Copias", configuration.Copias);
            }

            if (configuration.CorMarcaDagua != null)
            {
                UnidanfeDLL.SetParameter("CorMarcaDagua", configuration.CorMarcaDagua);
            }

            if (configuration.Delete != null)
            {
                UnidanfeDLL.SetParameter("Delete", configuration.Delete == true ? 1 : 0);
            }

            if (configuration.Email != null)
            {
                UnidanfeDLL.SetParameter("Email", configuration.Email);
            }

            if (configuration.EmailCC != null)
            {
                UnidanfeDLL.SetParameter("EmailCC", configuration.EmailCC);
            }

            if (configuration.EmailCCO != null)
            {
                UnidanfeDLL.SetParameter("EmailCCO", configuration.EmailCCO);
            }

            if (configuration.EnviaEmail != null)
            {
                UnidanfeDLL.SetParameter("EnviaEmail", configuration.EnviaEmail == true ? 1 : 0);
            }

            if (configuration.IgnorarEmailXML != null)
            {
                // IgnorarEmailXML is passed unconverted, not through the 1/0 mapping used for the
                // flags around it.
                UnidanfeDLL.SetParameter("IgnorarEmailXML", configuration.IgnorarEmailXML);
            }

            if (configuration.ImagemAdicional != null)
            {
                UnidanfeDLL.SetParameter("ImagemAdicional", configuration.ImagemAdicional);
            }

            if (configuration.Impressora != null)
            {
                UnidanfeDLL.SetParameter("Impressora", configuration.Impressora);
            }

            if (configuration.Imprimir != null)
            {
                UnidanfeDLL.SetParameter("Imprimir", configuration.Imprimir == true ? 1 : 0);
            }

            if (configuration.ImprimirApenasComprovanteTEF != null)
            {
                // This flag is sent on its own; nothing here checks that the ComprovanteTEF list
                // has entries.
                UnidanfeDLL.SetParameter("ImprimirApenasComprovanteTEF", configuration.ImprimirApenasComprovanteTEF == true ? 1 : 0);
            }
            if (configuration.ImprimirProdutos != null)
            {
                UnidanfeDLL.SetParameter("ImprimirProdutos", configuration.ImprimirProdutos == true ? 1 : 0);
            }

            if (configuration.ImprimirIEEmitente != null)
            {
                // The DLL receives the underscored name in the string, not the property name, so
                // renaming the property leaves the parameter name unchanged.
                UnidanfeDLL.SetParameter("Imprimir_IE_Emitente", configuration.ImprimirIEEmitente == true ? 1 : 0);
            }

            if (configuration.ITT != null)
            {
                UnidanfeDLL.SetParameter("ITT", configuration.ITT == true ? 1 : 0);
            }

            if (configuration.ITTP != null)
            {
                UnidanfeDLL.SetParameter("ITTP", configuration.ITTP == true ? 1 : 0);
            }

            if (configuration.LarguraBobina != null)
            {
                UnidanfeDLL.SetParameter("LarguraBobina", configuration.LarguraBobina);
            }

            if (configuration.Logotipo != null)
            {
                UnidanfeDLL.SetParameter("Logotipo", configuration.Logotipo);
            }

            if (configuration.NFe != null)
            {
                UnidanfeDLL.SetParameter("NFe", configuration.NFe);
            }

            if (configuration.NomePDF != null)
            {
                UnidanfeDLL.SetParameter("NomePDF", configuration.NomePDF);
            }

            if (configuration.NomeImpressao != null)
            {
                UnidanfeDLL.SetParameter("NomeImpressao", configuration.NomeImpressao);
            }

            if (configuration.PastaLocalQRCode != null)
            {
                UnidanfeDLL.SetParameter("PastaLocalQRCode", configuration.PastaLocalQRCode);
            }

            if (configuration.PastaPDF != null)
            {
                UnidanfeDLL.SetParameter("PastaPDF", configuration.PastaPDF);
            }

            if (configuration.PosYMarcaDagua != null)
            {
                UnidanfeDLL.SetParameter("PosYMarcaDagua", configuration.PosYMarcaDagua);
            }

            if (configuration.Remetente != null)
            {
                UnidanfeDLL.SetParameter("Remetente", configuration.Remetente);
            }

            if (configuration.SaidaErros != null)
            {
                UnidanfeDLL.SetParameter("SaidaErros", configuration.SaidaErros);
            }

            if (configuration.TextoDiagonal != null)
            {
                UnidanfeDLL.SetParameter("TextoDiagonal", configuration.TextoDiagonal);
            }

            if (configuration.TextoMarcaDAgua != null)
            {
                UnidanfeDLL.SetParameter("TextoMarcaDAgua", configuration.TextoMarcaDAgua);
            }

            if (configuration.Visualizar != null)
            {
                UnidanfeDLL.SetParameter("Visualizar", configuration.Visualizar == true ? 1 : 0);
            }

            if (configuration.Powered != null)
            {
                UnidanfeDLL.SetParameter("Powered", configuration.Powered);
            }

            if (configuration.PublicidadeUnidanfe != null)
            {
                // From here through mascarar_cpf_motorista the parameter names are lower case with
                // underscores and differ from the property names.
                UnidanfeDLL.SetParameter("publicidade_unidanfe", configuration.PublicidadeUnidanfe == true ? 1 : 0);
            }

            if (configuration.ImprimirDatahoraGeracao != null)
            {
                UnidanfeDLL.SetParameter("imprimir_datahora_geracao", configuration.ImprimirDatahoraGeracao == true ? 1 : 0);
            }

            if (configuration.ImprimirCampoAssinatura != null)
            {
                UnidanfeDLL.SetParameter("imprimir_campo_assinatura", configuration.ImprimirCampoAssinatura == true ? 1 : 0);
            }

            if (configuration.PreencherIdentificacaoEmitente != null)
            {
                UnidanfeDLL.SetParameter("preencher_identificacao_emitente", configuration.PreencherIdentificacaoEmitente == true ? 1 : 0);
            }

            if (configuration.MascararCpfEmitente != null)
            {
                UnidanfeDLL.SetParameter("mascarar_cpf_emitente", configuration.MascararCpfEmitente == true ? 1 : 0);
            }

            if (configuration.MascararCpfDestinatario != null)
            {
                UnidanfeDLL.SetParameter("mascarar_cpf_destinatario", configuration.MascararCpfDestinatario == true ? 1 : 0);
            }

            if (configuration.MascararCpfTransportador != null)
            {
                UnidanfeDLL.SetParameter("mascarar_cpf_transportador", configuration.MascararCpfTransportador == true ? 1 : 0);
            }

            if (configuration.MascararCpfLocalEntrega != null)
            {
                UnidanfeDLL.SetParameter("mascarar_cpf_local_entrega", configuration.MascararCpfLocalEntrega == true ? 1 : 0);
            }

            if (configuration.MascararCpfLocalRetirada != null)
            {
                UnidanfeDLL.SetParameter("mascarar_cpf_local_retirada", configuration.MascararCpfLocalRetirada == true ? 1 : 0);
            }

            if (configuration.MascararCpfMotorista != null)
            {
                UnidanfeDLL.SetParameter("mascarar_cpf_motorista", configuration.MascararCpfMotorista == true ? 1 : 0);
            }

            // The sender and SMTP fields from here on are also sent by EmailExtAction under the
            // same parameter names.
            if (configuration.EmailRemetente != null)
            {
                UnidanfeDLL.SetParameter("EmailRemetente", configuration.EmailRemetente);
            }

            if (configuration.NomeRemetente != null)
            {
                UnidanfeDLL.SetParameter("NomeRemetente", configuration.NomeRemetente);
            }

            if (configuration.SmtpServidor != null)
            {
                UnidanfeDLL.SetParameter("SmtpServidor", configuration.SmtpServidor);
            }

            // The port is checked for being positive rather than for null, so 0 or a negative
            // value sends nothing. It goes as text, so 587 is sent as "587".
            if (configuration.SmtpPorta > 0)
            {
                UnidanfeDLL.SetParameter("SmtpPorta", configuration.SmtpPorta.ToString());
            }

            if (configuration.SmtpConta != null)
            {
                UnidanfeDLL.SetParameter("SmtpConta", configuration.SmtpConta);
            }

            // SmtpSSL and SmtpTLS are sent independently of each other, so both can go as 1.
            if (configuration.SmtpAutenticar != null)
            {
                UnidanfeDLL.SetParameter("SmtpAutenticar", configuration.SmtpAutenticar == true ? 1 : 0);
            }

            if (configuration.SmtpSSL != null)
            {
                UnidanfeDLL.SetParameter("SmtpSSL", configuration.SmtpSSL == true ? 1 : 0);
            }

            if (configuration.SmtpTLS != null)
            {
                UnidanfeDLL.SetParameter("SmtpTLS", configuration.SmtpTLS == true ? 1 : 0);
            }

            if (configuration.SmtpSenha != null)
            {
                UnidanfeDLL.SetParameter("SmtpSenha", configuration.SmtpSenha);
            }

            if (configuration.SmtpHelo != null)
            {
                UnidanfeDLL.SetParameter("SmtpHelo", configuration.SmtpHelo);
            }

            if (configuration.SmtpFormatoRemetente != null)
            {
                UnidanfeDLL.SetParameter("SmtpFormatoRemetente", configuration.SmtpFormatoRemetente);
            }

            if (configuration.SmtpEnderecoResposta != null)
            {
                UnidanfeDLL.SetParameter("SmtpEnderecoResposta", configuration.SmtpEnderecoResposta);
            }

            if (configuration.SmtpMaximoEmailsPorHora > 0)
            {
                // Sent only when positive, and without the ToString conversion applied to the
                // port.
                UnidanfeDLL.SetParameter("SmtpMaximoEmailsPorHora", configuration.SmtpMaximoEmailsPorHora);
            }

            // IsNullOrWhiteSpace skips an empty or blank message, whereas the other string fields
            // are sent even when empty.
            if (!string.IsNullOrWhiteSpace(configuration.MensagemContribuinte))
            {
                UnidanfeDLL.SetParameter("MensagemContribuinte", configuration.MensagemContribuinte);
            }
        }
    }
}
