/*
 * Drives UnidanfeServices from an ERP program: it points the library at the console folder, makes
 * sure an XML input exists, generates a DANFE PDF, lists the e-mail accounts and sends that PDF by
 * e-mail. The generation and e-mail calls share one configuration folder under the temp directory,
 * and both set WaitProcess. The PDF path is rebuilt from the same folder and file names given to
 * the generation call, and it is then used as the attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evvinor.Unidanfe;
using Evvinor.Unidanfe.Configurations;

namespace Evvinor.Unidanfe.Exemplo
{
    /// <summary>
    /// Exemplo da parte do ERP: aponta a biblioteca para a pasta do console, gera um DANFE aguardando o
    /// resultado, lista as contas de e-mail e envia um e-mail avulso.
    /// Uso: Evvinor.Unidanfe.Exemplo.exe &lt;pasta do console&gt; [arquivo XML do DF-e]
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                System.Console.WriteLine("Uso: Evvinor.Unidanfe.Exemplo.exe <pasta do Evvinor.Unidanfe.Console.exe> [arquivo XML do DF-e]");
                return 1;
            }

            // GetFullPath resolves a relative folder against the current directory, so the library
            // gets an absolute path.
            UnidanfeServices.ConfigureService(Path.GetFullPath(args[0]));

            var pasta = Path.Combine(Path.GetTempPath(), "unidanfe-exemplo");
            Directory.CreateDirectory(pasta);
            // With no XML argument, a minimal placeholder document is written to nfe.xml inside
            // the temp folder, replacing it on every run.
            var xml = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(pasta, "nfe.xml");
            if (args.Length < 2)
            {
                File.WriteAllText(xml, "<nfeProc><NFe><infNFe Id=\"NFe35240112345678000195550010000001231000001234\" versao=\"4.00\"/></NFe></nfeProc>");
            }

            UnidanfeServices.Execute(new UnidanfeConfiguration
            {
                Arquivo = xml,
                PastaConfiguracao = pasta,
                PastaPDF = Path.Combine(pasta, "pdf"),
                NomePDF = "danfe.pdf",
                WaitProcess = true
            });
            // This must match PastaPDF plus NomePDF above; changing either one without this line
            // attaches a path that was not generated.
            var pdf = Path.Combine(pasta, "pdf", "danfe.pdf");
            System.Console.WriteLine("DANFE gerado: " + pdf);

            var contas = UnidanfeServices.GetEmailAccounts();
            System.Console.WriteLine("Contas de e-mail: " + contas.Count);
            foreach (var conta in contas)
            {
                System.Console.WriteLine("  " + conta.Id + ": " + conta.Email + " (" + conta.ServidorSMTP + ":" + conta.PortaSMTP + ")");
            }

            // The e-mail reuses the same PastaConfiguracao as the generation call and attaches the
            // PDF by its full path.
            UnidanfeServices.EnviarEmail(new UnidanfeConfiguration
            {
                PastaConfiguracao = pasta,
                EmailRemetente = "loja@exemplo.com.br",
                NomeRemetente = "Loja Exemplo",
                Destinatarios = "cliente@exemplo.com.br",
                Assunto = "DANFE da sua compra",
                Texto = "Segue o DANFE da sua compra.",
                Data = DateTime.Now,
                Anexos = new List<string> { pdf },
                WaitProcess = true
            });
            System.Console.WriteLine("E-mail entregue ao UniDANFe (pasta " + Path.Combine(pasta, "emails_ext") + ").");
            return 0;
        }
    }
}
