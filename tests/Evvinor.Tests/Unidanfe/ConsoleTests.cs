/*
 * Each test serializes a UnidanfeConfiguration to a JSON file, starts the console as its own
 * process with an action name, and checks the exit code, the captured output and the files
 * produced. Action names are passed in both lower and upper case ("dfe", "DFE"). After every
 * recognized action the JSON file must be gone, even when the action fails. Only an unknown action
 * keeps it. Outputs are those of the substitute renderer: a text PDF, a message file under
 * emails_ext, and notices in the process log.
 */
using System.Collections.Generic;
using System.IO;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Enumerations;
using Xunit;
using static Evvinor.Tests.Unidanfe.UnidanfeAmbiente;

namespace Evvinor.Tests.Unidanfe
{
    /// <summary>
    /// Cada ação pelo comando de partida do console (processo próprio, com o renderizador substituto).
    /// </summary>
    public class ConsoleTests
    {
        [Fact]
        public void Dfe_GeraPdfDoXml()
        {
            var pasta = NovaPasta();
            var json = EscreverJson(pasta, new UnidanfeConfiguration
            {
                Arquivo = EscreverNFe(pasta),
                PastaPDF = Path.Combine(pasta, "pdf"),
                NomePDF = "nota.pdf",
                Copias = 2,
                PastaConfiguracao = pasta
            });

            // RodarConsole returns the exit code and the captured output. Only the code matters
            // here.
            var (codigo, _) = RodarConsole(json, "dfe");

            Assert.Equal(0, codigo);
            var pdf = File.ReadAllText(Path.Combine(pasta, "pdf", "nota.pdf"));
            // The substitute renderer writes a readable PDF, so the header, the access key and the
            // copy count (2, from Copias) are checked as plain text.
            Assert.StartsWith("%PDF-", pdf);
            Assert.Contains("Chave de acesso: " + Chave, pdf);
            Assert.Contains("Copias: 2", pdf);
            Assert.False(File.Exists(json));
        }

        [Fact]
        public void Dfe_ArquivoInexistenteOuVazio_Falha()
        {
            var pasta = NovaPasta();
            var inexistente = Path.Combine(pasta, "nao-existe.xml");
            // GravaLogProcesso makes the console print its process log, which is where the
            // DFEGETERRO line with the unreadable path appears.
            var json = EscreverJson(pasta, new UnidanfeConfiguration { Arquivo = inexistente, PastaConfiguracao = pasta, GravaLogProcesso = true });

            var (codigo, saida) = RodarConsole(json, "DFE");

            Assert.NotEqual(0, codigo);
            Assert.Contains("DFEGETERRO retorno=Não foi possível ler o arquivo '" + inexistente + "'", saida);
            Assert.False(File.Exists(json));

            // An empty Arquivo is rejected by parameter validation before native initialization,
            // so DFEINITB must never appear in the log.
            json = EscreverJson(pasta, new UnidanfeConfiguration { Arquivo = "", PastaConfiguracao = pasta, GravaLogProcesso = true });
            (codigo, saida) = RodarConsole(json, "DFE");

            Assert.NotEqual(0, codigo);
            Assert.Contains("O parâmetro 'Arquivo' deve ser um caminho válido", saida);
            Assert.DoesNotContain("DFEINITB", saida);
            Assert.False(File.Exists(json));
        }

        [Fact]
        public void EmailExt_GravaAMensagem()
        {
            var pasta = NovaPasta();
            var json = EscreverJson(pasta, new UnidanfeConfiguration
            {
                PastaConfiguracao = pasta,
                EmailRemetente = "loja@exemplo.com",
                Destinatarios = "cliente@exemplo.com",
                BCC = "copia@exemplo.com",
                Assunto = "Sua nota",
                Texto = "Segue a nota.",
                Data = new System.DateTime(2024, 3, 5),
                Anexos = new List<string> { "/qualquer/nota.pdf" }
            });

            var (codigo, _) = RodarConsole(json, "EMAIL_EXT");

            Assert.Equal(0, codigo);
            // Assert.Single requires exactly one message file under emails_ext in
            // PastaConfiguracao.
            var mensagem = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(pasta, "emails_ext"))));
            Assert.Contains("Para: cliente@exemplo.com", mensagem);
            Assert.Contains("CCO: copia@exemplo.com", mensagem);
            // The date 2024-03-05 is written as yyyy-MM-dd. The attachment path is reduced to its
            // file name, nota.pdf.
            Assert.Contains("Data: 2024-03-05", mensagem);
            Assert.Contains("Anexos: nota.pdf", mensagem);
            Assert.False(File.Exists(json));
        }

        [Fact]
        public void ContaEmail_GuardaAConta_E_InfoALista()
        {
            var pasta = NovaPasta();
            var json = EscreverJson(pasta, new UnidanfeConfiguration
            {
                PastaConfiguracao = pasta,
                EmailRemetente = "loja@exemplo.com",
                SmtpServidor = "smtp.exemplo.com",
                SmtpPorta = 587
            });
            // CONTAEMAIL stores the account under PastaConfiguracao. The INFO run below reads it
            // back from the same folder.
            Assert.Equal(0, RodarConsole(json, "CONTAEMAIL").codigo);
            Assert.False(File.Exists(json));

            // INFO chooses what to report from AcaoDLL in the JSON, here the email accounts. The
            // XML reply reaches the output through the process log.
            json = EscreverJson(pasta, new UnidanfeConfiguration { AcaoDLL = AcoesDLL.InfoContasEmail, PastaConfiguracao = pasta, GravaLogProcesso = true });
            var (codigo, saida) = RodarConsole(json, "INFO");

            Assert.Equal(0, codigo);
            // The stored account must come back as id 1, with the sender address and port 587
            // inside contasEmail.
            Assert.Matches("<UnidanfeResult>\\s+<contasEmail><contaEmail id=\"1\">.*<email>loja@exemplo.com</email>.*<portaSMTP>587</portaSMTP>.*</contasEmail>\\s+</UnidanfeResult>", saida);
            Assert.False(File.Exists(json));
        }

        /// <summary>
        /// Window actions and sending the outbox only print a notice under the substitute renderer,
        /// but they must still exit with 0 and consume the JSON.
        /// </summary>
        [Theory]
        [InlineData("EMAILS", "caixa de e-mails")]
        [InlineData("CONFIGURAR", "janela de configuração")]
        [InlineData("LICENCAS", "janela de licenças")]
        [InlineData("ENVIAEMAIL", "enviaria os e-mails pendentes")]
        public void Telas_E_EnvioDaCaixa_RodamAteOFim(string acao, string aviso)
        {
            var pasta = NovaPasta();
            var json = EscreverJson(pasta, new UnidanfeConfiguration { PastaConfiguracao = pasta });

            var (codigo, saida) = RodarConsole(json, acao);

            Assert.Equal(0, codigo);
            Assert.Contains(aviso, saida);
            Assert.False(File.Exists(json));
        }

        [Fact]
        public void AcaoDesconhecida_E_JsonAusente_SaemComErro()
        {
            var pasta = NovaPasta();
            var json = EscreverJson(pasta, new UnidanfeConfiguration { PastaConfiguracao = pasta });

            // A mistyped action stops before the file counts as temporary, so it stays for a corrected run.
            Assert.NotEqual(0, RodarConsole(json, "IMPRIMIR").codigo);
            Assert.True(File.Exists(json));
            // With the JSON gone, even a valid action must exit with an error.
            File.Delete(json);
            Assert.NotEqual(0, RodarConsole(json, "DFE").codigo);
        }
    }
}
