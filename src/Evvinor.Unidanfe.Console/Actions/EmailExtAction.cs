/*
 * Sends the parameters of an e-mail to the DLL: attachments, sender, date, recipients, subject,
 * body and SMTP account settings. It follows the DFEAction pattern, with one SetParameter call per
 * field that has a value, 1/0 for flags and at most nine numbered attachments, but sends only
 * these e-mail fields. InitDLL picks it for the EMAIL_EXT action.
 */
using System;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Console.Actions.Contract;

namespace Evvinor.Unidanfe.Console.Actions
{
    /// <summary>
    /// Ação EmailExt
    /// </summary>
    internal class EmailExtAction : IAction
    {
        /// <summary>
        /// Null fields send nothing; the date and the port use sentinel checks instead of null
        /// checks.
        /// </summary>
        public void Initialize(UnidanfeConfiguration configuration)
        {
            if (configuration.Anexos != null && configuration.Anexos.Count > 0)
            {
                for (var i = 0; i < configuration.Anexos.Count; i++)
                {
                    // Attachments are capped at nine, Anexo1 to Anexo9, as in DFEAction, and later
                    // entries are dropped.
                    if (i > 8) //Considerando que 9 é a quantidade maxima de anexos permitido pelo DFE
                    {
                        break;
                    }
                    else
                    {
                        UnidanfeDLL.SetParameter($"Anexo{i + 1}", configuration.Anexos[i]);
                    }
                }
            }

            if (configuration.EmailRemetente != null)
            {
                UnidanfeDLL.SetParameter("EmailRemetente", configuration.EmailRemetente);
            }

            if (configuration.NomeRemetente != null)
            {
                UnidanfeDLL.SetParameter("NomeRemetente", configuration.NomeRemetente);
            }

            // DateTime.MinValue, also the default of an unset DateTime, counts as no date. Any
            // other value is sent as year-month-day text with hyphens and no time part.
            if (configuration.Data != DateTime.MinValue)
            {
                UnidanfeDLL.SetParameter("Data", configuration.Data.ToString("yyyy-MM-dd"));
            }

            if (configuration.Destinatarios != null)
            {
                // Recipient fields are passed unconverted; nothing here splits or validates them.
                UnidanfeDLL.SetParameter("Destinatarios", configuration.Destinatarios);
            }

            if (configuration.CC != null)
            {
                UnidanfeDLL.SetParameter("CC", configuration.CC);
            }

            if (configuration.BCC != null)
            {
                UnidanfeDLL.SetParameter("BCC", configuration.BCC);
            }

            if (configuration.ReplyTo != null)
            {
                UnidanfeDLL.SetParameter("ReplyTo", configuration.ReplyTo);
            }

            if (configuration.Assunto != null)
            {
                UnidanfeDLL.SetParameter("Assunto", configuration.Assunto);
            }

            if (configuration.Texto != null)
            {
                UnidanfeDLL.SetParameter("Texto", configuration.Texto);
            }

            if (configuration.SmtpServidor != null)
            {
                UnidanfeDLL.SetParameter("SmtpServidor", configuration.SmtpServidor);
            }

            // Any nonzero port is sent as text, so only 0 is skipped; DFEAction instead requires a
            // positive value.
            if (configuration.SmtpPorta != 0)
            {
                UnidanfeDLL.SetParameter("SmtpPorta", configuration.SmtpPorta.ToString());
            }

            if (configuration.SmtpConta != null)
            {
                UnidanfeDLL.SetParameter("SmtpConta", configuration.SmtpConta);
            }

            if (configuration.SmtpAutenticar != null)
            {
                // SMTP switches map true to 1 and false to 0.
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
        }
    }
}
