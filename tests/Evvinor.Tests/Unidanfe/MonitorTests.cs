/*
 * Runs the queue monitor as a separate process with "--monitor <queue folder>" and the
 * libwin32stub.so library preloaded. Jobs are JSON files named
 * Evvinor.Unidanfe.Console_Dfe_<name>.json. The monitor renders the DFE jobs, deletes each job it
 * completes, writes <job>.err beside any that fails, and leaves jobs with another action
 * untouched. After 20 jobs the monitor starts a replacement and exits, unless
 * UNIDANFE_MONITOR_NO_RECYCLE is set. A second class runs monitors on threads of this process to
 * check the queue mutex. A second monitor on a busy queue returns 0. A mutex abandoned by a dead
 * owner is released by the library's probe, so a new monitor can take over.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Evvinor.Unidanfe;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Console;
using Evvinor.Unidanfe.Enumerations;
using Newtonsoft.Json;
using Xunit;
using static Evvinor.Tests.Unidanfe.UnidanfeAmbiente;

namespace Evvinor.Tests.Unidanfe
{
    /// <summary>
    /// O monitor da fila (--monitor) como processo; cada teste o encerra pelo id.
    /// </summary>
    public class MonitorTests
    {
        /// <summary>
        /// The queue is the fila_1 folder inside a fresh folder. The parent is returned through
        /// pasta, so the XMLs and PDFs stay outside the queue, where the monitor would not pick
        /// them up as jobs.
        /// </summary>
        private static string NovaFila(out string pasta)
        {
            pasta = NovaPasta();
            var fila = Path.Combine(pasta, "fila_1");
            Directory.CreateDirectory(fila);
            return fila;
        }

        private static string Enfileirar(string fila, string nome, UnidanfeConfiguration configuracao)
        {
            var arquivo = Path.Combine(fila, "Evvinor.Unidanfe.Console_Dfe_" + nome + ".json");
            // Writing under a .tmp name and then renaming means the monitor only ever sees a .json
            // name once the content is fully written.
            File.WriteAllText(arquivo + ".tmp", JsonConvert.SerializeObject(configuracao));
            File.Move(arquivo + ".tmp", arquivo);
            return arquivo;
        }

        private static Process IniciarMonitor(string fila, StringBuilder saida, bool semReciclar = false)
        {
            var inicio = new ProcessStartInfo(ConsoleExe, "--monitor \"" + fila + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            inicio.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Pasta, "libwin32stub.so");
            // Removes any inherited value so that only semReciclar decides whether the monitor
            // recycles.
            inicio.EnvironmentVariables.Remove("UNIDANFE_MONITOR_NO_RECYCLE");
            if (semReciclar)
            {
                inicio.EnvironmentVariables["UNIDANFE_MONITOR_NO_RECYCLE"] = "1";
            }
            var processo = Process.Start(inicio);
            // Output lines arrive on another thread, so appends and the final read of saida take
            // the same lock.
            processo.OutputDataReceived += (s, e) => { lock (saida) { saida.AppendLine(e.Data); } };
            processo.BeginOutputReadLine();
            return processo;
        }

        [Fact]
        public void Monitor_ProcessaAFila_ErrNaFalha_IgnoraOutrasAcoes_ParaComSigint()
        {
            var fila = NovaFila(out var pasta);
            var bom = Enfileirar(fila, "bom", new UnidanfeConfiguration { Arquivo = EscreverNFe(pasta), PastaPDF = pasta, NomePDF = "bom", GravaLogProcesso = true });
            // A job pointing to a missing XML must fail and leave a .err file with the read error.
            var ruim = Enfileirar(fila, "ruim", new UnidanfeConfiguration { Arquivo = Path.Combine(pasta, "nada.xml"), PastaConfiguracao = pasta });
            // Named like a DFE job but carrying EmailExt, so the monitor must skip it and leave
            // the file in place.
            var outraAcao = Enfileirar(fila, "email", new UnidanfeConfiguration { AcaoDLL = AcoesDLL.EmailExt, PastaConfiguracao = pasta });
            var saida = new StringBuilder();
            using (var monitor = IniciarMonitor(fila, saida))
            {
                try
                {
                    // Aguardar polls the condition and fails the test with the message if it never
                    // holds.
                    Aguardar(() => File.Exists(Path.Combine(pasta, "bom.pdf")) && File.Exists(ruim + ".err"), "a fila inicial não foi processada");
                    var chegou = Enfileirar(fila, "chegou", new UnidanfeConfiguration { Arquivo = EscreverNFe(pasta), PastaPDF = pasta, NomePDF = "chegou" });
                    // A job added while the monitor is already running must also be rendered and
                    // then removed from the queue.
                    Aguardar(() => File.Exists(Path.Combine(pasta, "chegou.pdf")) && !File.Exists(chegou), "o arquivo que chegou depois não foi processado");

                    Assert.False(File.Exists(bom));
                    Assert.False(File.Exists(ruim));
                    Assert.Contains("Não foi possível ler o arquivo", File.ReadAllText(ruim + ".err"));
                    Assert.True(File.Exists(outraAcao));

                    // Sends SIGINT through sh. The monitor must stop within 30 s, exit with 0, and
                    // log "sinal CtrlCEvent" as the reason.
                    Process.Start("sh", "-c \"kill -INT " + monitor.Id + "\"").WaitForExit();
                    Assert.True(monitor.WaitForExit(30000), "o monitor não parou com SIGINT");
                    // The call without a timeout also waits for the redirected output to finish,
                    // so saida is complete before it is checked.
                    monitor.WaitForExit();
                    Assert.Equal(0, monitor.ExitCode);
                    lock (saida)
                    {
                        Assert.Contains("motivo=sinal CtrlCEvent", saida.ToString());
                    }
                }
                finally
                {
                    // Kills the monitor by id in case an assertion failed while it was still
                    // running.
                    Encerrar(monitor.Id);
                }
            }
        }

        [Fact]
        public void Monitor_Depois20Trabalhos_IniciaOSubstituto_SalvoComNoRecycle()
        {
            // The same 21 jobs are run once with recycling and once with
            // UNIDANFE_MONITOR_NO_RECYCLE.
            foreach (var semReciclar in new[] { false, true })
            {
                var fila = NovaFila(out var pasta);
                // 21 jobs exceed the 20-job limit by one, so with recycling the last PDF can only
                // come from the replacement monitor.
                for (var i = 1; i <= 21; i++)
                {
                    Enfileirar(fila, i.ToString("00"), new UnidanfeConfiguration { Arquivo = EscreverNFe(pasta), PastaPDF = pasta, NomePDF = "n" + i });
                }

                using (var monitor = IniciarMonitor(fila, new StringBuilder(), semReciclar))
                {
                    try
                    {
                        Aguardar(() => Directory.GetFiles(pasta, "*.pdf").Length == 21 && !Directory.GetFiles(fila).Any(), "a fila não foi esvaziada");
                        if (semReciclar)
                        {
                            // Without recycling, the original monitor is still running after the
                            // queue empties, and it is the only monitor on this queue.
                            Assert.False(monitor.WaitForExit(1000));
                            Assert.Equal(new[] { monitor.Id }, Monitores(fila));
                        }
                        else
                        {
                            // With recycling, the original exits with 0 and exactly one monitor,
                            // the replacement, remains on the queue.
                            Assert.True(monitor.WaitForExit(30000));
                            Assert.Equal(0, monitor.ExitCode);
                            Assert.Single(Monitores(fila));
                        }
                    }
                    finally
                    {
                        Encerrar(monitor.Id);
                        // Also kills the replacement, which Encerrar(monitor.Id) does not reach.
                        EncerrarMonitores(fila);
                    }
                }
            }
        }
    }

    /// <summary>
    /// No mesmo processo dos outros testes que usam a DLL nativa (o Dispose do monitor chama DFEKILL).
    /// </summary>
    [Collection("UnidanfeSequencial")]
    public class MonitorNoProcessoTests
    {
        /// <summary>
        /// No Mono o mutex nomeado só é visto dentro do processo: o segundo monitor é testado numa
        /// outra thread deste processo.
        /// </summary>
        [Fact]
        public void SegundoMonitorNaMesmaPasta_Sai0()
        {
            var fila = Path.Combine(NovaPasta(), "fila_1");
            using (var pronto = new ManualResetEventSlim())
            using (var sair = new ManualResetEventSlim())
            {
                var primeiro = new Thread(() =>
                {
                    // The first monitor holds the queue until sair is set. pronto tells the test
                    // thread that it has taken the queue.
                    using (ConsoleMonitorService.Create(fila, true))
                    {
                        pronto.Set();
                        sair.Wait();
                    }
                });
                primeiro.Start();
                try
                {
                    Assert.True(pronto.Wait(30000));
                    // While the queue is held, a second monitor for the same folder must return 0
                    // instead of running.
                    Assert.Equal(0, ConsoleMonitorService.Run(fila));
                }
                finally
                {
                    // Releases the first thread even after a failed assertion, so Join does not
                    // block forever.
                    sair.Set();
                    primeiro.Join();
                }
            }
        }

        /// <summary>
        /// O monitor anterior morreu dono do mutex da fila (aqui uma thread que termina sem soltá-lo): a
        /// sondagem da biblioteca recebe o mutex abandonado e o solta, e o novo monitor assume a fila.
        /// </summary>
        [Fact]
        public void MonitorMortoDonoDoMutex_SondagemDaBibliotecaSolta_NovoMonitorAssume()
        {
            var fila = Path.Combine(NovaPasta(), "fila_1");
            Directory.CreateDirectory(fila);
            // The thread creates the queue mutex as its initial owner and ends without releasing
            // it, which leaves the mutex abandoned.
            var morto = new Thread(() => new Mutex(true, DfeQueueContext.GetMonitorMutexName(fila)));
            morto.Start();
            morto.Join();

            // Sem o JSON na fila a biblioteca só sonda o monitor e não inicia processo.
            UnidanfeServices.EnsureConsoleMonitorStartedAction(fila, Path.Combine(fila, "Evvinor.Unidanfe.Console_Dfe_x.json"));

            var assumiu = false;
            var novo = new Thread(() =>
            {
                using (var monitor = ConsoleMonitorService.Create(fila, true))
                {
                    // Create returns a monitor only when it obtained the queue, so a non-null
                    // value means the abandoned mutex was freed by the probe.
                    assumiu = monitor != null;
                }
            });
            novo.Start();
            novo.Join();
            Assert.True(assumiu, "o novo monitor não assumiu a fila");
        }
    }
}
