/*
 * Helps tests that run the console executable from the test output folder under Linux. The static
 * constructor puts the stub library in LD_PRELOAD for the test process, so any console started
 * from it inherits the stub, and RodarConsole also sets the variable itself. Tests get fresh
 * temporary folders and write NFe XML and JSON configuration files into them. They run the console
 * and collect its combined output, or poll a condition with a deadline. Monitor processes are
 * found and killed through their /proc command lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Evvinor.Unidanfe.Configurations;
using Newtonsoft.Json;
using Xunit;

namespace Evvinor.Tests.Unidanfe
{
    /// <summary>
    /// Testes que tocam estado estático (DLL nativa carregada no processo, delegates da biblioteca)
    /// rodam um de cada vez.
    /// </summary>
    [CollectionDefinition("UnidanfeSequencial", DisableParallelization = true)]
    public class UnidanfeSequencial
    {
    }

    /// <summary>
    /// O console, os substitutos nativos e a biblioteca ficam na pasta de saída dos testes.
    /// </summary>
    internal static class UnidanfeAmbiente
    {
        /// <summary>
        /// EscreverNFe writes this value into the infNFe Id, after the "NFe" prefix.
        /// </summary>
        internal const string Chave = "35240112345678000195550010000001231000001234";
        /// <summary>
        /// The test output folder, where the console executable and libwin32stub.so are expected to
        /// be.
        /// </summary>
        internal static readonly string Pasta = AppDomain.CurrentDomain.BaseDirectory;
        internal static readonly string ConsoleExe = Path.Combine(Pasta, "Evvinor.Unidanfe.Console.exe");

        /// <summary>
        /// Runs before any member is first used, so LD_PRELOAD is set before a test can start a
        /// console.
        /// </summary>
        static UnidanfeAmbiente()
        {
            // Os consoles que a biblioteca inicia herdam o ambiente: kernel32 vem do stub pré-carregado.
            Environment.SetEnvironmentVariable("LD_PRELOAD", Path.Combine(Pasta, "libwin32stub.so"));
        }

        internal static string NovaPasta()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets a new folder
            // under unidanfe-testes. Nothing here deletes it.
            var pasta = Path.Combine(Path.GetTempPath(), "unidanfe-testes", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        internal static string EscreverNFe(string pasta, string nome = "nfe.xml")
        {
            var arquivo = Path.Combine(pasta, nome);
            // A minimal nfeProc with only the Id and versao attributes. Any file with the same
            // name is overwritten.
            File.WriteAllText(arquivo, "<nfeProc><NFe><infNFe Id=\"NFe" + Chave + "\" versao=\"4.00\"/></NFe></nfeProc>");
            return arquivo;
        }

        internal static string EscreverJson(string pasta, UnidanfeConfiguration configuracao)
        {
            var arquivo = Path.Combine(pasta, Guid.NewGuid().ToString("N") + ".json");
            // Null properties are left out of the file instead of being written as null.
            File.WriteAllText(arquivo, JsonConvert.SerializeObject(configuracao, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            return arquivo;
        }

        /// <summary>
        /// Roda o console com LD_PRELOAD e devolve o código de saída e a saída; encerra-o pelo id se
        /// não terminar.
        /// </summary>
        internal static (int codigo, string saida) RodarConsole(params string[] argumentos)
        {
            // Each argument is wrapped in double quotes, so a path with spaces stays one argument.
            var inicio = new ProcessStartInfo(ConsoleExe, string.Join(" ", argumentos.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            inicio.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Pasta, "libwin32stub.so");
            using (var processo = Process.Start(inicio))
            {
                try
                {
                    var saida = new StringBuilder();
                    // These handlers can run on different threads, hence the lock. The final event
                    // has null Data, which appends an empty line.
                    processo.OutputDataReceived += (s, e) => { lock (saida) { saida.AppendLine(e.Data); } };
                    processo.ErrorDataReceived += (s, e) => { lock (saida) { saida.AppendLine(e.Data); } };
                    processo.BeginOutputReadLine();
                    processo.BeginErrorReadLine();
                    // Waits at most 120000 ms (two minutes); after that the assertion fails the
                    // test.
                    Assert.True(processo.WaitForExit(120000), "o console não terminou");
                    // With redirected async reading, the parameterless WaitForExit waits for both
                    // streams to drain, so saida is complete when it is read.
                    processo.WaitForExit();
                    lock (saida)
                    {
                        return (processo.ExitCode, saida.ToString());
                    }
                }
                finally
                {
                    // Runs even if the assertion throws, so a hung console is not left running.
                    Encerrar(processo.Id);
                }
            }
        }

        internal static void Encerrar(int id)
        {
            try
            {
                // Throws ArgumentException when no process with that id is running.
                using (var processo = Process.GetProcessById(id))
                {
                    processo.Kill();
                    processo.WaitForExit(10000);
                }
            }
            catch (ArgumentException)
            {
                // já terminou
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Ids dos monitores (--monitor) que atendem a pasta informada ou uma subpasta dela.
        /// </summary>
        internal static int[] Monitores(string pasta)
        {
            return Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d))
                .Where(nome => nome.All(char.IsDigit))
                .Where(nome =>
                {
                    try
                    {
                        // cmdline separates arguments with NUL characters. Replacing them with
                        // spaces lets the substring checks match, and a subfolder path contains
                        // pasta as well.
                        var linha = File.ReadAllText("/proc/" + nome + "/cmdline").Replace('\0', ' ');
                        return linha.Contains("--monitor") && linha.Contains(pasta);
                    }
                    catch (IOException)
                    {
                        return false;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return false;
                    }
                })
                .Select(int.Parse).ToArray();
        }

        /// <summary>
        /// Varre duas vezes: um processo recém-criado ainda pode mostrar a linha de comando do pai.
        /// </summary>
        internal static void EncerrarMonitores(string pasta)
        {
            // Two passes 300 ms apart also catch monitors started or renamed during the first
            // pass.
            for (var vez = 0; vez < 2; vez++)
            {
                foreach (var id in Monitores(pasta))
                {
                    Encerrar(id);
                }
                System.Threading.Thread.Sleep(300);
            }
        }

        internal static void Aguardar(Func<bool> condicao, string mensagem, int segundos = 90)
        {
            var relogio = Stopwatch.StartNew();
            // The condition is checked before the deadline, every 100 ms. With the default of 90
            // seconds, the test fails about 90 s after the first false result.
            while (!condicao())
            {
                Assert.True(relogio.Elapsed.TotalSeconds < segundos, mensagem);
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
