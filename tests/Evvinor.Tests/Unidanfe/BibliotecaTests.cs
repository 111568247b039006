/*
 * Drives the library services end to end: each call writes a JSON command under the configuration
 * folder's temp directory and starts the external console, which consumes the command and writes a
 * PDF, an email file or an error back. Other tests exercise the pure parts, such as queue folder
 * validation, monitor mutex names, the outcomes of waiting for a monitor to start, and the adapter
 * from the interop configuration. The tests share the console folder, running monitors and static
 * service state, so the collection runs them one at a time. Each test gets its own folder and
 * shuts down the monitors it started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvinor.Unidanfe;
using Evvinor.Unidanfe.Adapter;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Enumerations;
using Evvinor.Unidanfe.Exceptions;
using Evvinor.Unidanfe.Services.Email;
using Evvinor.Unidanfe.Utility;
using Newtonsoft.Json;
using Xunit;
using static Evvinor.Tests.Unidanfe.UnidanfeAmbiente;

namespace Evvinor.Tests.Unidanfe
{
    /// <summary>
    /// Trabalhos da biblioteca (004) até o console real e o renderizador substituto. Cada teste encerra
    /// pelo id os monitores que causou.
    /// </summary>
    [Collection("UnidanfeSequencial")]
    public class BibliotecaTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the services are pointed back at the
        /// shared console folder before every test, including after one that redirected them.
        /// </summary>
        public BibliotecaTests()
        {
            UnidanfeServices.ConfigureService(Pasta);
        }

        /// <summary>
        /// Command files and temporary files land in &lt;configuration
        /// folder&gt;/tmp/evvinor.unidanfe.
        /// </summary>
        private static string PastaTemp(string pastaConfiguracao) => Path.Combine(pastaConfiguracao, "tmp", "evvinor.unidanfe");

        /// <summary>
        /// Cada chamada grava um comando novo e inicia o console, que o apaga ao terminar.
        /// </summary>
        private static void ConsoleConsomeOComandoDeCada(string pastaTemp, params Action[] chamadas)
        {
            // Files present before each call are recorded so the call's new command can be
            // isolated. Single fails if a call writes no command or more than one.
            var comandos = new List<string>();
            foreach (var chamada in chamadas)
            {
                var antes = Directory.Exists(pastaTemp) ? Directory.GetFiles(pastaTemp, "Evvinor.Unidanfe.Command_*.json") : new string[0];
                chamada();
                comandos.Add(Directory.GetFiles(pastaTemp, "Evvinor.Unidanfe.Command_*.json").Except(antes).Single());
            }
            // The wait comes after all calls, so the commands are consumed concurrently. It
            // succeeds only once every recorded command file has been deleted.
            Aguardar(() => !comandos.Any(File.Exists), "o console não consumiu os comandos em " + pastaTemp);
        }

        [Fact]
        public void Execute_DfePelaFila_AguardandoOuNao_DocumentoRuimDaUnidanfeExceptionComOErr()
        {
            var pasta = NovaPasta();
            var pastaRuim = NovaPasta();
            try
            {
                // With WaitProcess set, the PDF must already exist when Execute returns. The
                // second call does not wait, so its PDF has to be polled for.
                UnidanfeServices.Execute(new UnidanfeConfiguration { Arquivo = EscreverNFe(pasta), PastaConfiguracao = pasta, PastaPDF = pasta, NomePDF = "um", WaitProcess = true });
                Assert.True(File.Exists(Path.Combine(pasta, "um.pdf")));

                UnidanfeServices.Execute(new UnidanfeConfiguration { Arquivo = EscreverNFe(pasta), PastaConfiguracao = pasta, PastaPDF = pasta, NomePDF = "dois" });
                Aguardar(() => File.Exists(Path.Combine(pasta, "dois.pdf")), "o segundo PDF não apareceu");

                // Outra pasta: no Mono cada chamada inicia um monitor (o mutex não é visto entre
                // processos) e os dois monitores da primeira pasta disputariam o mesmo .err.
                var ruim = Path.Combine(pastaRuim, "ruim.xml");
                // The document path does not exist. The exception message must carry the document
                // path, the nested exception text and the originating process id.
                var erro = Assert.Throws<UnidanfeException>(() => UnidanfeServices.Execute(new UnidanfeConfiguration { Arquivo = ruim, PastaConfiguracao = pastaRuim, WaitProcess = true }));
                Assert.Contains("XML=" + ruim, erro.Message);
                Assert.Contains("Excecao=Evvinor.Unidanfe.Exceptions.UnidanfeException: Não foi possível ler o arquivo '" + ruim + "'", erro.Message);
                Assert.Contains("Origem=pid=", erro.Message);
                // The queue folder is derived from the bad folder's temp path. The test waits
                // until it is empty, so neither the command nor its error file stays behind.
                var fila = DfeQueueContext.GetCurrent().GetQueueFolder(PastaTemp(pastaRuim));
                Aguardar(() => !Directory.GetFiles(fila).Any(), "o JSON ou o .err ficou na fila");
            }
            finally
            {
                // Runs even when an assertion fails, so monitors from both folders never outlive
                // the test.
                EncerrarMonitores(pasta);
                EncerrarMonitores(pastaRuim);
            }
        }

        [Fact]
        public void ExecuteCom_AdaptaAConfiguracaoInterop()
        {
            var pasta = NovaPasta();
            try
            {
                new UnidanfeServices_Interop().Execute(new UnidanfeConfiguration_Interop
                {
                    Arquivo = EscreverNFe(pasta),
                    PastaConfiguracao = pasta,
                    PastaPDF = pasta,
                    NomePDF = "com",
                    Copias = "3",
                    WaitProcess = "True"
                });

                Assert.Contains("Copias: 3", File.ReadAllText(Path.Combine(pasta, "com.pdf")));
            }
            finally
            {
                EncerrarMonitores(pasta);
            }
        }

        [Fact]
        public void EnviarEmail_Entrega_E_FalhaComOuSemSaidaDaUnidanfeException()
        {
            var pasta = NovaPasta();
            // Without a document, the email is written as a single file under emails_ext in the
            // configuration folder.
            UnidanfeServices.EnviarEmail(new UnidanfeConfiguration { PastaConfiguracao = pasta, Destinatarios = "cliente@exemplo.com", Assunto = "Nota", WaitProcess = true });
            Assert.Contains("Para: cliente@exemplo.com", File.ReadAllText(Directory.GetFiles(Path.Combine(pasta, "emails_ext")).Single()));

            // Uma PastaPDF que não pode ser criada faz o console sair com erro: sem saída com o log
            // desligado, com o log e a exceção na saída com ele ligado.
            var arquivo = EscreverNFe(pasta);
            // Both log settings must end in the same exception carrying an error code, whether or
            // not the console produced output.
            foreach (var log in new[] { false, true })
            {
                var erro = Assert.Throws<UnidanfeException>(() => UnidanfeServices.EnviarEmail(new UnidanfeConfiguration { PastaConfiguracao = pasta, PastaPDF = Path.Combine(arquivo, "pdf"), WaitProcess = true, GravaLogProcesso = log }));
                Assert.Contains("ErrorCode:", erro.Message);
            }
        }

        [Fact]
        public void TelasEDisparoDeEmail_IniciamOConsole_NasDuasFormas()
        {
            var pasta = NovaPasta();
            var com = new UnidanfeServices_Interop();
            // Each interop variant passes the folder explicitly, so its commands appear under that
            // folder's temp directory.
            ConsoleConsomeOComandoDeCada(PastaTemp(pasta),
                () => com.DisparaEmailPastaConfig(pasta),
                () => com.ShowConfigurationScreenPastaConfig(pasta),
                () => com.ShowEmailScreenPastaConfig(pasta),
                () => com.ShowLicencaScreenPastaConfig(pasta));

            // Sem pasta: a biblioteca usa <pasta do console>/Evvinor_EXE.
            ConsoleConsomeOComandoDeCada(PastaTemp(Path.Combine(Pasta, "Evvinor_EXE")),
                UnidanfeServices.DisparaEmail,
                UnidanfeServices.ShowConfigurationScreen,
                () => UnidanfeServices.ShowEmailScreen(),
                () => UnidanfeServices.ShowLicencaScreen());
        }

        [Fact]
        public void ManutencaoContaEmail_E_GetEmailAccounts_DevolveAsContas()
        {
            // A unique address lets Single find this test's account even if the shared accounts
            // file already holds others.
            var email = Guid.NewGuid().ToString("N") + "@exemplo.com";
            try
            {
                // The port is given as a number here, and GetEmailAccounts must return it
                // unchanged alongside the server.
                UnidanfeServices.ManutencaoContaEmail(new UnidanfeConfiguration { EmailRemetente = email, SmtpServidor = "smtp.exemplo.com", SmtpPorta = 465, WaitProcess = true });

                var conta = UnidanfeServices.GetEmailAccounts().Single(c => c.Email == email);
                Assert.Equal("smtp.exemplo.com", conta.ServidorSMTP);
                Assert.Equal(465, conta.PortaSMTP);
            }
            finally
            {
                // The accounts file lives in the shared console folder and is deleted so later
                // runs start without it.
                File.Delete(Path.Combine(Pasta, "contasemail.xml"));
            }
        }

        [Fact]
        public void ConfigureService_ApontaAPastaDoConsole()
        {
            var vazia = NovaPasta();
            try
            {
                // Configuring an empty folder still succeeds and sets the current directory.
                // Sending then fails because there is no console to start, and finally restores
                // the shared folder.
                UnidanfeServices.ConfigureService(vazia);
                Assert.True(UnidanfeServices.Initialized);
                Assert.Equal(vazia, EmbeddedAssembly.CurrentDirectory);
                Assert.ThrowsAny<Exception>(() => UnidanfeServices.EnviarEmail(new UnidanfeConfiguration { PastaConfiguracao = vazia, WaitProcess = true }));
            }
            finally
            {
                UnidanfeServices.ConfigureService(Pasta);
            }
        }

        [Fact]
        public void XmlInformado_GravadoEmArquivoTemporario()
        {
            var pasta = NovaPasta();
            string publicado = null;
            // The hook is static and shared, so it is saved and restored in finally. While
            // replaced, it captures the command path instead of starting a monitor.
            var original = UnidanfeServices.EnsureConsoleMonitorStartedAction;
            UnidanfeServices.EnsureConsoleMonitorStartedAction = (fila, json) => publicado = json;
            try
            {
                // Arquivo holds XML content rather than a path, so the library must write it to a
                // file and point the command at that file.
                var xml = "<nfeProc><NFe><infNFe Id=\"NFe" + Chave + "\"/></NFe></nfeProc>";
                UnidanfeServices.Execute(new UnidanfeConfiguration { Arquivo = xml, PastaConfiguracao = pasta });

                var arquivo = JsonConvert.DeserializeObject<UnidanfeConfiguration>(File.ReadAllText(publicado)).Arquivo;
                // The written file must sit in the temp folder and end in -dfe.xml, with content
                // identical to the XML passed in.
                Assert.Equal(PastaTemp(pasta), Path.GetDirectoryName(arquivo));
                Assert.EndsWith("-dfe.xml", arquivo);
                Assert.Equal(xml, File.ReadAllText(arquivo));
            }
            finally
            {
                UnidanfeServices.EnsureConsoleMonitorStartedAction = original;
                if (publicado != null)
                {
                    File.Delete(publicado);
                }
            }
        }

        [Fact]
        public void PastaDaFila_Validacao_Posse_E_NomeDoMutex()
        {
            // These checks work on paths only and create nothing on disk.
            var contexto = DfeQueueContext.GetCurrent();
            var fila = contexto.GetQueueFolder("/tmp/x/tmp/evvinor.unidanfe");
            var outraFila = "/tmp/x/tmp/evvinor.unidanfe/fila_1";

            // A trailing separator is trimmed, while a blank path and the temp folder itself are
            // rejected as queue folders.
            Assert.Equal(outraFila, contexto.ValidateQueueFolder(outraFila + "/"));
            Assert.Throws<ArgumentException>(() => contexto.ValidateQueueFolder(" "));
            Assert.Throws<ArgumentException>(() => contexto.ValidateQueueFolder("/tmp/x/tmp/evvinor.unidanfe"));
            // Only direct children of the queue folder count as owned; files in subfolders or in
            // another queue do not.
            Assert.True(contexto.OwnsFile(fila, Path.Combine(fila, "a.json")));
            Assert.False(contexto.OwnsFile(fila, Path.Combine(fila, "sub", "a.json")));
            Assert.False(contexto.OwnsFile(fila, Path.Combine(outraFila, "a.json")));

            // The name ignores a trailing separator and differs per queue. It must contain no
            // slashes, since a backslash in a named mutex is read as a namespace separator on
            // Windows.
            var nome = DfeQueueContext.GetMonitorMutexName(outraFila);
            Assert.Equal(nome, DfeQueueContext.GetMonitorMutexName(outraFila + "/"));
            Assert.NotEqual(nome, DfeQueueContext.GetMonitorMutexName(fila));
            Assert.DoesNotContain("/", nome);
            Assert.DoesNotContain("\\", nome);
        }

        [Fact]
        public void IsDfeQueueFile_SoJsonLegivelDeDfe()
        {
            var pasta = NovaPasta();
            // Only a readable JSON whose action is Dfe is a queue file. Another action, malformed
            // JSON and a missing file all give false without throwing.
            var dfe = EscreverJson(pasta, new UnidanfeConfiguration { AcaoDLL = AcoesDLL.Dfe });
            var email = EscreverJson(pasta, new UnidanfeConfiguration { AcaoDLL = AcoesDLL.EmailExt });
            var invalido = Path.Combine(pasta, "invalido.json");
            File.WriteAllText(invalido, "{ nao é json");

            Assert.True(UnidanfeServices.IsDfeQueueFile(dfe));
            Assert.False(UnidanfeServices.IsDfeQueueFile(email));
            Assert.False(UnidanfeServices.IsDfeQueueFile(invalido));
            Assert.False(UnidanfeServices.IsDfeQueueFile(Path.Combine(pasta, "nao-existe.json")));
        }

        [Fact]
        public void WaitForMonitorStartup_Desfechos()
        {
            // The short timeout keeps the TimedOut case fast, and the second, smaller interval
            // sets how often the three checks are repeated.
            UnidanfeServices.MonitorStartupResult Esperar(Func<bool> rodando, Func<bool> processado, Func<bool> saiu) =>
                UnidanfeServices.WaitForMonitorStartup(rodando, processado, saiu, TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(10));

            // Precedence as asserted: running wins over processed and exited, and processed wins
            // over exited.
            Assert.Equal(UnidanfeServices.MonitorStartupResult.Running, Esperar(() => true, () => true, () => true));
            Assert.Equal(UnidanfeServices.MonitorStartupResult.QueueProcessed, Esperar(() => false, () => true, () => false));
            Assert.Equal(UnidanfeServices.MonitorStartupResult.ProcessExited, Esperar(() => false, () => false, () => true));
            Assert.Equal(UnidanfeServices.MonitorStartupResult.TimedOut, Esperar(() => false, () => false, () => false));

            // Depois da saída o estado é conferido de novo: o monitor pode ter assumido nesse meio tempo.
            var consultas = 0;
            // The first call to the running check returns false and the second returns true. So
            // after exit is seen, the running state is read again and Running wins.
            Assert.Equal(UnidanfeServices.MonitorStartupResult.Running, Esperar(() => consultas++ > 0, () => false, () => true));
        }

        [Fact]
        public void Adapt_ConverteOsValoresCom_EMantemOPadraoDoQueNaoExiste()
        {
            // Text is parsed per target type. "7" becomes the ContaEmail action and "0" becomes
            // SELF, while "Sim" and "oitenta" cannot be parsed and leave null. Copias, already an
            // int, passes through unchanged.
            var alvo = ConfigurationAdapter.Adapt(new UnidanfeConfiguration_Interop
            {
                AcaoDLL = "7",
                AnexarDFe = "true",
                Cancelada = "Sim",
                Copias = 2,
                LarguraBobina = "oitenta",
                SmtpPorta = "587",
                SmtpFormatoRemetente = "0",
                Anexos = new List<string> { "a.pdf" },
                WaitProcess = "True"
            });

            Assert.Equal(AcoesDLL.ContaEmail, alvo.AcaoDLL);
            Assert.True(alvo.AnexarDFe);
            Assert.Null(alvo.Cancelada);
            Assert.Equal(2, alvo.Copias);
            Assert.Null(alvo.LarguraBobina);
            Assert.Equal(587, alvo.SmtpPorta);
            Assert.Equal(FormatoRemetente.SELF, alvo.SmtpFormatoRemetente);
            Assert.Equal(new[] { "a.pdf" }, alvo.Anexos);
            Assert.True(alvo.WaitProcess);
            // Fields not set on the source keep the target's defaults: false for GravaLogProcesso
            // and null for Powered.
            Assert.False(alvo.GravaLogProcesso);
            Assert.Null(alvo.Powered);
        }
    }
}
