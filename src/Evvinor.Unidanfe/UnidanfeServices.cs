/*
 * Runs an external console executable that does the real work: each public method builds a
 * configuration, and Execute serializes it to JSON in a temp folder and hands it to that console.
 * Dfe requests go through a queue: the JSON is published into a queue folder, a long-running
 * monitor process is started unless a named mutex shows one already running, and the caller may
 * then poll until the JSON disappears or an .err file appears. Every other action starts the
 * console once with the JSON path and an action argument, optionally waiting for it and capturing
 * its output, from which a <UnidanfeResult> block becomes the result. Static state shared by all
 * calls is the initialization flags and the per-folder cleanup schedule, which is guarded by a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Enumerations;
using Evvinor.Unidanfe.Exceptions;
using Evvinor.Unidanfe.Shared.Model.Information;
using Evvinor.Unidanfe.Utility;
using Evvinor.Utility.Basic;

namespace Evvinor.Unidanfe
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class UnidanfeServices
    {
        #region Private Properties
        /// <summary>
        /// Kept apart from Initialized so that ConfigureService, which resets Initialized, does not
        /// subscribe the AssemblyResolve handler a second time.
        /// </summary>
        private static bool assemblyResolverRegistered;
        /// <summary>
        /// Bounds both the wait for the start mutex and each single wait for a launched monitor to
        /// take the queue.
        /// </summary>
        private static readonly TimeSpan ConsoleMonitorStartupTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Per-stream cap on captured console output; AppendLimited keeps the most recent
        /// characters and drops the oldest.
        /// </summary>
        private const int MaxProcessOutputChars = 1024 * 1024;
        /// <summary>
        /// Matches the names GetConsoleConfigurationFileName produces for Dfe requests (prefix, 32
        /// hex digits, .json).
        /// </summary>
        internal const string DfeQueueFilePattern = "Evvinor.Unidanfe.Console_Dfe_*.json";
        /// <summary>
        /// Matches the names of direct-command JSONs; TryCleanupOldTempFiles uses it to find stale
        /// ones.
        /// </summary>
        internal const string DirectCommandFilePattern = "Evvinor.Unidanfe.Command_*.json";
        private static readonly object tempCleanupLock = new object();
        /// <summary>
        /// Maps a temp folder to the UTC time before which no new cleanup runs there; keys compare
        /// ignoring case, so "C:\X" and "c:\x" share one entry.
        /// </summary>
        private static readonly Dictionary<string, DateTime> tempCleanupUtcByDirectory = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Execute reaches monitor start-up and waiting through these assignable delegates rather
        /// than calling the methods directly, so other code in the assembly can replace them.
        /// </summary>
        internal static Action<string, string> EnsureConsoleMonitorStartedAction = EnsureConsoleMonitorStarted;
        internal static Action<string, string> WaitQueuedConsoleFileProcessedAction = WaitQueuedConsoleFileProcessed;
        #endregion

        #region Public Properties
        /// <summary>
        /// Indica se o serviço já foi inicializado
        /// </summary>
        public static bool Initialized { get; private set; }
        #endregion Public Properties

        #region Private Methods
        /// <summary>
        /// Does nothing once Initialized is true; Initialized is set only after
        /// EmbeddedAssembly.Load returns, so if Load throws, the next call tries again.
        /// </summary>
        private static void Initialize()
        {
            if (!Initialized)
            {

                if (!assemblyResolverRegistered)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver.AssemblyResolve;
                    assemblyResolverRegistered = true;
                }
                EmbeddedAssembly.Load();
                Initialized = true;
            }
        }

        /// <summary>
        /// Swallows every exception, so a missing, locked or inaccessible file is silently left
        /// alone.
        /// </summary>
        private static void DeleteFileIfExists(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes direct-command JSONs and -dfe.xml files older than 24 hours, at most once per
        /// hour per folder. Example: a first call at 10:00 schedules the next run for 11:00, and a
        /// call at 10:30 returns at once.
        /// </summary>
        private static void TryCleanupOldTempFiles(string pastaTemp)
        {
            try
            {
                var now = DateTime.UtcNow;
                DateTime nextCleanupUtc;
                lock (tempCleanupLock)
                {
                    if (tempCleanupUtcByDirectory.TryGetValue(pastaTemp, out nextCleanupUtc) && nextCleanupUtc > now)
                    {
                        return;
                    }

                    // The next run time is recorded before the scan, so a scan that fails is not
                    // retried within the hour; the lock covers only the dictionary and not the
                    // file work.
                    tempCleanupUtcByDirectory[pastaTemp] = now.AddHours(1);
                }

                var directory = new DirectoryInfo(pastaTemp);
                if (!directory.Exists)
                {
                    return;
                }

                var limit = now.AddHours(-24);
                // Only the top folder is scanned; queued Dfe JSONs use a different prefix and are
                // not matched here.
                var files = directory.GetFiles(DirectCommandFilePattern).Concat(directory.GetFiles("*-dfe.xml"));
                foreach (var file in files)
                {
                    // Files last written exactly 24 hours ago or earlier are removed.
                    if (file.LastWriteTimeUtc <= limit)
                    {
                        DeleteFileIfExists(file.FullName);
                    }
                }
            }
            catch
            {
                // Limpeza de temporários é melhor-esforço e não deve impedir o envio.
            }
        }

        /// <summary>
        /// Empty and null lines are skipped. Example: with 1,048,570 chars in the builder,
        /// appending a 10-char line plus a 2-char newline gives 1,048,582, so the first 6 chars are
        /// removed and truncated is set.
        /// </summary>
        private static void AppendLimited(StringBuilder builder, string value, ref bool truncated)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            builder.AppendLine(value);
            if (builder.Length > MaxProcessOutputChars)
            {
                builder.Remove(0, builder.Length - MaxProcessOutputChars);
                truncated = true;
            }
        }

        private static string GetConsoleMonitorMutexName(string pastaTemp)
        {
            return DfeQueueContext.GetMonitorMutexName(pastaTemp);
        }

        /// <summary>
        /// A separate ".Start" mutex serializes launchers, while the main mutex shows whether a
        /// monitor holds the queue.
        /// </summary>
        private static string GetConsoleMonitorStartMutexName(string pastaTemp)
        {
            return GetConsoleMonitorMutexName(pastaTemp) + ".Start";
        }

        /// <summary>
        /// The monitor counts as running when its named mutex exists and cannot be taken at once. A
        /// missing mutex or any unexpected error means not running; access denied means running.
        /// </summary>
        private static bool IsConsoleMonitorRunning(string pastaTemp)
        {
            try
            {
                using (var mutex = Mutex.OpenExisting(GetConsoleMonitorMutexName(pastaTemp)))
                {
                    bool acquired;
                    try
                    {
                        // A zero timeout keeps the probe from ever blocking.
                        acquired = mutex.WaitOne(0);
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex means its owner died, so the monitor is treated as
                        // not running; the wait still made this thread its owner, so it is
                        // released below like a free one.
                        acquired = true;
                    }

                    if (acquired)
                    {
                        // The probe releases the mutex at once so it does not itself look like a
                        // running monitor to other callers.
                        mutex.ReleaseMutex();
                        return false;
                    }

                    return true;
                }
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // The mutex exists but cannot be opened from this security context, so some
                // monitor is taken to hold it.
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal enum MonitorStartupResult
        {
            Running,
            QueueProcessed,
            ProcessExited,
            TimedOut
        }

        /// <summary>
        /// Polls every pollInterval. Running is checked before QueueProcessed, then process exit,
        /// then timeout. On exit or timeout both success checks run once more, so a monitor that
        /// took the queue just as it exited or as time ran out still counts as success. Taking
        /// delegates lets it run without real processes. Example: with a 30 s timeout and 100 ms
        /// interval there are about 300 rounds.
        /// </summary>
        internal static MonitorStartupResult WaitForMonitorStartup(Func<bool> isRunning, Func<bool> isQueueProcessed,
                                                                   Func<bool> hasExited, TimeSpan timeout,
                                                                   TimeSpan pollInterval)
        {
            var stopwatch = Stopwatch.StartNew();
            while (true)
            {
                if (isRunning())
                {
                    return MonitorStartupResult.Running;
                }

                if (isQueueProcessed())
                {
                    return MonitorStartupResult.QueueProcessed;
                }

                // Between the first checks and the exit, the monitor may have taken the mutex or
                // finished the file, so the process ending is not by itself a failure.
                if (hasExited())
                {
                    if (isRunning())
                    {
                        return MonitorStartupResult.Running;
                    }

                    if (isQueueProcessed())
                    {
                        return MonitorStartupResult.QueueProcessed;
                    }

                    return MonitorStartupResult.ProcessExited;
                }

                if (stopwatch.Elapsed >= timeout)
                {
                    if (isRunning())
                    {
                        return MonitorStartupResult.Running;
                    }

                    if (isQueueProcessed())
                    {
                        return MonitorStartupResult.QueueProcessed;
                    }

                    return MonitorStartupResult.TimedOut;
                }

                // Sleeping after the checks makes the first check immediate; the timeout can
                // overshoot by one interval plus the time the checks take.
                Thread.Sleep(pollInterval);
            }
        }

        /// <summary>
        /// Appends one line stamped with UTC time and process id to the console's .err file. An
        /// IOException such as a lock held by another writer is retried up to 10 times, 20 ms
        /// apart; other write errors end the attempt silently.
        /// </summary>
        private static void WriteMonitorStartupDiagnostic(string message)
        {
            var line = string.Format("{0:yyyy-MM-ddTHH:mm:ss.fffZ} PID={1} => MONITOR_PARTIDA {2}{3}",
                                     DateTime.UtcNow,
                                     Process.GetCurrentProcess().Id,
                                     message,
                                     Environment.NewLine);
            var diagnosticFileName = Path.Combine(EmbeddedAssembly.CurrentDirectory,
                                                  "Evvinor.Unidanfe.Console.err");
            for (var attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    File.AppendAllText(diagnosticFileName, line);
                    return;
                }
                catch (IOException)
                {
                    Thread.Sleep(20);
                }
                catch (UnauthorizedAccessException)
                {
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Uses double-checked locking: it returns early if a monitor is running, otherwise takes
        /// the start mutex and checks again. It launches only while the request is still pending,
        /// trying at most twice, and any failure leaves the JSON in the queue.
        /// </summary>
        private static void EnsureConsoleMonitorStarted(string pastaTemp, string queuedFile)
        {
            var queueContext = DfeQueueContext.GetCurrent();
            queueContext.ValidateQueueFolder(pastaTemp);
            // Rejects any request file that is not in this process's queue folder before anything
            // is launched.
            if (!queueContext.OwnsFile(pastaTemp, queuedFile))
            {
                throw new UnidanfeException("O pedido DFe não pertence à pasta da fila deste processo: " + queuedFile);
            }

            if (IsConsoleMonitorRunning(pastaTemp))
            {
                return;
            }

            // Creates or opens the mutex without owning it; ownership comes only from WaitOne
            // below.
            using (var mutex = new Mutex(false, GetConsoleMonitorStartMutexName(pastaTemp)))
            {
                var acquired = false;
                try
                {
                    try
                    {
                        acquired = mutex.WaitOne(ConsoleMonitorStartupTimeout);
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex means the previous launcher died holding it;
                        // ownership passes to this thread, so it is treated as acquired and
                        // released in the finally.
                        acquired = true;
                    }

                    // Another launcher may have started the monitor while this one waited for the
                    // lock.
                    if (IsConsoleMonitorRunning(pastaTemp))
                    {
                        return;
                    }

                    if (!acquired)
                    {
                        // Without the lock, a JSON that is gone or has an .err means the request
                        // was already handled, which is not an error here.
                        if (!DfeQueueFiles.Exists(queuedFile) ||
                            DfeQueueFiles.Exists(GetQueuedConsoleFileErrorName(queuedFile)))
                        {
                            return;
                        }

                        var message = string.Format(
                            "Não foi possível obter o bloqueio de inicialização do monitor para a fila '{0}' em {1:0} segundos. json='{2}'. O JSON permanece na fila.",
                            pastaTemp, ConsoleMonitorStartupTimeout.TotalSeconds, queuedFile);
                        WriteMonitorStartupDiagnostic(message);
                        throw new UnidanfeException(message);
                    }

                    // Even holding the lock, nothing is launched if the request was already
                    // consumed or failed, since a monitor may have processed it and exited.
                    if (!DfeQueueFiles.Exists(queuedFile) ||
                        DfeQueueFiles.Exists(GetQueuedConsoleFileErrorName(queuedFile)))
                    {
                        return;
                    }

                    // The monitor runs without redirected streams, so there are no pipes to drain;
                    // the queue folder is passed as a quoted --monitor argument.
                    var processStartInfo = new ProcessStartInfo
                    {
                        FileName = Path.Combine(EmbeddedAssembly.CurrentDirectory,
                                                "Evvinor.Unidanfe.Console.exe"),
                        UseShellExecute = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false,
                        RedirectStandardOutput = false,
                        CreateNoWindow = true,
                        WorkingDirectory = EmbeddedAssembly.CurrentDirectory,
                        Arguments = "--monitor \"" + pastaTemp + "\""
                    };

                    var startupStopwatch = Stopwatch.StartNew();
                    Process monitor = null;
                    try
                    {
                        // A second start happens only when the first monitor exited with code 0
                        // without taking the queue; before it, the running, consumed and failed
                        // conditions are checked again.
                        for (var attempt = 0; attempt < 2; attempt++)
                        {
                            if (attempt > 0)
                            {
                                if (IsConsoleMonitorRunning(pastaTemp) ||
                                    !DfeQueueFiles.Exists(queuedFile) ||
                                    DfeQueueFiles.Exists(GetQueuedConsoleFileErrorName(queuedFile)))
                                {
                                    return;
                                }
                            }

                            // The handle from the earlier attempt is disposed before it is
                            // replaced.
                            monitor?.Dispose();
                            monitor = null;
                            monitor = Process.Start(processStartInfo);
                            if (monitor == null)
                            {
                                throw new InvalidOperationException("O sistema não retornou o processo do monitor.");
                            }

                            // Success means the monitor mutex is held, or the JSON is gone or has
                            // an .err beside it.
                            var startupResult = WaitForMonitorStartup(
                                () => IsConsoleMonitorRunning(pastaTemp),
                                () => !DfeQueueFiles.Exists(queuedFile) ||
                                      DfeQueueFiles.Exists(GetQueuedConsoleFileErrorName(queuedFile)),
                                () => monitor.HasExited,
                                ConsoleMonitorStartupTimeout,
                                TimeSpan.FromMilliseconds(100));

                            if (startupResult == MonitorStartupResult.Running ||
                                startupResult == MonitorStartupResult.QueueProcessed)
                            {
                                WriteMonitorStartupDiagnostic(string.Format(
                                    "status={0} monitorPid={1} duracaoMs={2} fila={3} json={4}",
                                    startupResult, monitor.Id, startupStopwatch.ElapsedMilliseconds,
                                    pastaTemp, queuedFile));
                                return;
                            }

                            // ExitCode is read only when the process has exited, because Process
                            // throws if it is read while the process is still running.
                            var exitCode = startupResult == MonitorStartupResult.ProcessExited
                                               ? monitor.ExitCode.ToString()
                                               : "em execução";
                            // Only a clean exit on the first attempt is retried. Example: attempt
                            // 0 exits 0, a diagnostic is logged and the loop repeats; if attempt 1
                            // also exits 0, the error below is thrown. A nonzero exit or a timeout
                            // throws at once.
                            if (startupResult == MonitorStartupResult.ProcessExited &&
                                monitor.ExitCode == 0 && attempt == 0)
                            {
                                WriteMonitorStartupDiagnostic(string.Format(
                                    "status=ProcessExited monitorPid={0} exitCode=0 novaTentativa=1 fila={1} json={2}",
                                    monitor.Id, pastaTemp, queuedFile));
                                continue;
                            }

                            var message = string.Format(
                                "O monitor do UniDANFe não assumiu a fila '{0}'. status={1}, monitorPid={2}, exitCode={3}, duracaoMs={4}, exe='{5}', json='{6}'. O JSON permanece na fila.",
                                pastaTemp, startupResult, monitor.Id, exitCode,
                                startupStopwatch.ElapsedMilliseconds, processStartInfo.FileName, queuedFile);
                            WriteMonitorStartupDiagnostic(message);
                            throw new UnidanfeException(message);
                        }

                        throw new InvalidOperationException(
                            "O monitor encerrou sem assumir a fila após duas tentativas.");
                    }
                    catch (UnidanfeException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        var message = string.Format(
                            "Falha ao iniciar o monitor do UniDANFe para a fila '{0}'. monitorPid={1}, duracaoMs={2}, exe='{3}', json='{4}', erro={5}. O JSON permanece na fila.",
                            pastaTemp, monitor?.Id.ToString() ?? "não iniciado",
                            startupStopwatch.ElapsedMilliseconds, processStartInfo.FileName, queuedFile, ex);
                        WriteMonitorStartupDiagnostic(message);
                        throw new UnidanfeException(message);
                    }
                    finally
                    {
                        // Disposing the Process object releases only the handle; the monitor keeps
                        // running.
                        monitor?.Dispose();
                    }
                }
                finally
                {
                    // The lock is released only when it was acquired, including the abandoned
                    // case; release errors are ignored.
                    if (acquired)
                    {
                        try { mutex.ReleaseMutex(); }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Example: "x.json" gives "x.json.err".
        /// </summary>
        private static string GetQueuedConsoleFileErrorName(string fileName)
        {
            return fileName + ".err";
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so the names match
        /// DfeQueueFilePattern or DirectCommandFilePattern. Dfe names are combined through
        /// DfeQueueFiles and all others through Path.Combine.
        /// </summary>
        internal static string GetConsoleConfigurationFileName(string pastaTemp, AcoesDLL action)
        {
            var prefix = action == AcoesDLL.Dfe ? "Evvinor.Unidanfe.Console_Dfe_" : "Evvinor.Unidanfe.Command_";
            var fileName = string.Format("{0}{1:N}.json", prefix, Guid.NewGuid());
            return action == AcoesDLL.Dfe
                ? DfeQueueFiles.Combine(pastaTemp, fileName)
                : Path.Combine(pastaTemp, fileName);
        }

        /// <summary>
        /// Content is written under a .tmp name and then moved into place, so the queue never holds
        /// a partly written JSON; the .tmp name does not end in .json and so does not match
        /// DfeQueueFilePattern.
        /// </summary>
        internal static void PublishQueuedConsoleFile(string fileName, string content)
        {
            var temporaryFileName = fileName + ".tmp";
            try
            {
                DfeQueueFiles.WriteAllText(temporaryFileName, content);
                DfeQueueFiles.Move(temporaryFileName, fileName);
            }
            finally
            {
                // After a successful move the temporary file no longer exists; after a failure
                // this removes whatever was left.
                DfeQueueFiles.TryDelete(temporaryFileName);
            }
        }

        /// <summary>
        /// True only when the file exists and parses into a configuration whose AcaoDLL is Dfe; any
        /// read or parse error gives false.
        /// </summary>
        internal static bool IsDfeQueueFile(string fileName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fileName) || !DfeQueueFiles.Exists(fileName))
                {
                    return false;
                }

                var configuration = JsonConvert.DeserializeObject<global::Evvinor.Unidanfe.Configurations.UnidanfeConfiguration>(
                    DfeQueueFiles.ReadAllText(fileName));
                return configuration?.AcaoDLL == AcoesDLL.Dfe;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Polls every 100 ms until the JSON disappears (success) or an .err appears, in which case
        /// its text is thrown. It gives up after 2 hours and checks every 5 s whether a monitor is
        /// still running, starting one if not.
        /// </summary>
        private static void WaitQueuedConsoleFileProcessed(string fileName, string pastaTemp)
        {
            var context = DfeQueueContext.GetCurrent();
            context.ValidateQueueFolder(pastaTemp);
            if (!context.OwnsFile(pastaTemp, fileName))
            {
                throw new UnidanfeException("O pedido DFe não pertence à pasta da fila deste processo: " + fileName);
            }

            var errorFileName = GetQueuedConsoleFileErrorName(fileName);
            var startedUtc = DateTime.UtcNow;
            // MinValue makes the first pass check the monitor at once.
            var nextMonitorCheckUtc = DateTime.MinValue;
            while (true)
            {
                // The queued file is looked up before the error file: the monitor writes the .err
                // before deleting the JSON, so a JSON already gone is never taken for success while
                // its .err appears in between. The error file is still acted on first, so a
                // failure is reported even if the JSON is still present.
                var pending = DfeQueueFiles.Exists(fileName);
                if (DfeQueueFiles.Exists(errorFileName))
                {
                    var message = DfeQueueFiles.ReadAllText(errorFileName);
                    // The .err is removed before throwing, so it is not left behind in the queue.
                    DfeQueueFiles.TryDelete(errorFileName);
                    throw new UnidanfeException(message);
                }

                if (pending)
                {
                    // The 2-hour limit counts from the start of this wait and applies only while
                    // the JSON is still present.
                    if (DateTime.UtcNow - startedUtc > TimeSpan.FromHours(2))
                    {
                        throw new UnidanfeException("Tempo limite excedido aguardando o processamento do arquivo '" + fileName + "' pelo monitor do UniDANFe.");
                    }

                    if (DateTime.UtcNow >= nextMonitorCheckUtc)
                    {
                        nextMonitorCheckUtc = DateTime.UtcNow.AddSeconds(5);
                        if (!IsConsoleMonitorRunning(pastaTemp))
                        {
                            // Called directly rather than through the action delegate; if it
                            // throws, the wait ends with that exception.
                            EnsureConsoleMonitorStarted(pastaTemp, fileName);
                        }
                    }

                    Thread.Sleep(100);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the system temp path, creating it if needed; any failure, including a blank
        /// path, is rethrown with the resolved path or "não resolvido" in the message.
        /// </summary>
        internal static string EnsureSystemTemporaryDirectory()
        {
            string temporaryDirectory = null;
            try
            {
                temporaryDirectory = Path.GetTempPath();
                if (string.IsNullOrWhiteSpace(temporaryDirectory))
                {
                    throw new InvalidOperationException("O Windows não retornou um caminho temporário válido.");
                }

                Directory.CreateDirectory(temporaryDirectory);
                return temporaryDirectory;
            }
            catch (Exception ex)
            {
                var display = string.IsNullOrWhiteSpace(temporaryDirectory) ? "não resolvido" : temporaryDirectory;
                throw new UnidanfeException("Não foi possível acessar ou criar o diretório temporário do sistema '" + display + "' configurado nas variáveis TMP/TEMP. Erro: " + ex.Message);
            }
        }
        /// <summary>
        /// Same as the overload below with the result discarded.
        /// </summary>
        internal static void Execute(UnidanfeConfiguration configuration, AcoesDLL action)
        {
            Execute(configuration, action, out _);
        }
        /// <summary>
        /// Order matters: initialize, stamp the action, turn inline XML into a file, resolve and
        /// clean the temp folder, and serialize. Dfe then takes the queue path; every other action
        /// starts the console directly.
        /// </summary>
        internal static void Execute(UnidanfeConfiguration configuration, AcoesDLL action, out object result)
        {
            result = null;
            object unidanfeResult = null;

            Initialize();

            // The caller's object is changed so that the serialized JSON carries this action.
            configuration.AcaoDLL = action;

            // Must run before serialization so the JSON holds a file path instead of the XML text.
            EnsureArquivoDFe(configuration);

            var pastaTemp = DefinirPastaTemp(configuration, EmbeddedAssembly.CurrentDirectory);
            TryCleanupOldTempFiles(pastaTemp);

            DfeQueueContext queueContext = null;
            if (action == AcoesDLL.Dfe)
            {
                queueContext = DfeQueueContext.GetCurrent();
                // Dfe requests go into a queue folder that the queue context derives from the temp
                // folder.
                pastaTemp = queueContext.GetQueueFolder(pastaTemp);
                DfeQueueFiles.CreateDirectory(pastaTemp);
            }
            var fileName = GetConsoleConfigurationFileName(pastaTemp, action);

            var jsonConfiguration = JsonConvert.SerializeObject(configuration, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            if (action == AcoesDLL.Dfe)
            {
                // Clears any stale .err of the same name, so it cannot be read as this request's
                // failure.
                DfeQueueFiles.TryDelete(GetQueuedConsoleFileErrorName(fileName));
                PublishQueuedConsoleFile(fileName, jsonConfiguration);
                if (configuration.GravaLogProcesso)
                {
                    WriteMonitorStartupDiagnostic("PEDIDO_PUBLICADO " + queueContext.Diagnostic +
                                                  " fila=" + pastaTemp + " json=" + fileName);
                }

                // Without WaitProcess this returns once a monitor is confirmed or the request is
                // already consumed; on this path the result stays null.
                EnsureConsoleMonitorStartedAction(pastaTemp, fileName);
                if (configuration.WaitProcess)
                {
                    WaitQueuedConsoleFileProcessedAction(fileName, pastaTemp);
                }
                result = unidanfeResult;
                return;
            }

            var configFile = new FileInfo(fileName);
            DeleteFileIfExists(GetQueuedConsoleFileErrorName(configFile.FullName));
            // Encoding.UTF8.GetBytes emits no byte-order mark, so the file is plain UTF-8 JSON.
            File.WriteAllBytes(configFile.FullName, Encoding.UTF8.GetBytes(jsonConfiguration));

            // Streams are redirected only when the call waits, because redirected pipes that
            // nobody reads could fill and stall the console.
            var processStartInfo = new ProcessStartInfo(Path.Combine(EmbeddedAssembly.CurrentDirectory,
                                                                     "Evvinor.Unidanfe.Console.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = false,
                RedirectStandardError = configuration.WaitProcess,
                RedirectStandardOutput = configuration.WaitProcess,
                CreateNoWindow = true,
                WorkingDirectory = EmbeddedAssembly.CurrentDirectory,
                Arguments = "\"" + configFile.FullName + "\" " + action.ToAction()
            };

            var strRetorno = "";
            // Records whether the console took the file; the catch deletes the JSON only when no
            // process was started.
            var processStarted = false;

            try
            {
                using (var process = new Process())
                {
                    process.StartInfo = processStartInfo;

                    if (configuration.WaitProcess)
                    {
                        var errorBuilder = new StringBuilder();
                        var outputBuilder = new StringBuilder();
                        var errorTruncated = false;
                        var outputTruncated = false;
                        var errorLock = new object();
                        var outputLock = new object();
                        using (var outputWaitHandle = new ManualResetEvent(false))
                        using (var errorWaitHandle = new ManualResetEvent(false))
                        {
                            // A null Data marks end of stream. Each stream has its own lock
                            // because the handlers run on other threads.
                            process.OutputDataReceived += (sender, e) =>
                            {
                                if (e.Data == null)
                                {
                                    outputWaitHandle.Set();
                                    return;
                                }

                                lock (outputLock)
                                {
                                    AppendLimited(outputBuilder, e.Data, ref outputTruncated);
                                }
                            };

                            process.ErrorDataReceived += (sender, e) =>
                            {
                                if (e.Data == null)
                                {
                                    errorWaitHandle.Set();
                                    return;
                                }

                                lock (errorLock)
                                {
                                    AppendLimited(errorBuilder, e.Data, ref errorTruncated);
                                }
                            };

                            // The asynchronous reads can begin only after Start.
                            processStarted = process.Start();
                            process.BeginOutputReadLine();
                            process.BeginErrorReadLine();

                            process.WaitForExit();

                            // Each end-of-stream signal is awaited for at most 5 s, so a stream
                            // that never closes cannot hang the call; later output is lost.
                            outputWaitHandle.WaitOne(TimeSpan.FromSeconds(5));
                            errorWaitHandle.WaitOne(TimeSpan.FromSeconds(5));

                            string strRetornoError;
                            string strRetornoOutput;
                            lock (errorLock)
                            {
                                strRetornoError = errorBuilder.ToString();
                            }

                            lock (outputLock)
                            {
                                strRetornoOutput = outputBuilder.ToString();
                            }

                            // The text becomes "ERROR: <stderr>" plus a newline, but only when
                            // stderr is non-blank, followed by "OUTPUT: <stdout>".
                            if (!string.IsNullOrWhiteSpace(strRetornoError))
                            {
                                strRetorno = "ERROR: " + strRetornoError + Environment.NewLine;
                            }

                            strRetorno += "OUTPUT: " + strRetornoOutput;
                            if (errorTruncated || outputTruncated)
                            {
                                strRetorno += Environment.NewLine + string.Format(
                                    "WARNING: Saída do processo limitada a {0} caracteres por stream.",
                                    MaxProcessOutputChars);
                            }

                            // Extracted before the exit-code check; a nonzero exit throws, so the
                            // out parameter stays null.
                            unidanfeResult = ExtractUnidanfeResult(strRetorno);

                            var processExitCode = process.ExitCode;
                            // A nonzero exit code is a failure whether or not the process wrote
                            // anything; the captured output goes into the message.
                            if (processExitCode != 0)
                            {
                                throw new UnidanfeException(strRetorno + Environment.NewLine + "ErrorCode:" + processExitCode);
                            }
                        }
                    }
                    else
                    {
                        processStarted = process.Start();
                    }

                    // Close releases the Process object; in the non-waiting case the console keeps
                    // running.
                    process.Close();
                }
            }
            catch
            {
                // A started console may still read the JSON, so it is kept then; stale command
                // JSONs are later removed by TryCleanupOldTempFiles.
                if (!processStarted)
                {
                    DeleteFileIfExists(configFile.FullName);
                }
                throw;
            }

            result = unidanfeResult;
        }

        /// <summary>
        /// Returns the text after the first &lt;UnidanfeResult&gt;, up to the next closing tag,
        /// trimming only CR and LF. Example: "OUTPUT:
        /// a&lt;UnidanfeResult&gt;\r\nX\r\n&lt;/UnidanfeResult&gt;" gives "X". With no closing tag,
        /// everything after the opening tag is returned; with no opening tag, the result is null.
        /// </summary>
        private static object ExtractUnidanfeResult(string output)
        {
            if (string.IsNullOrWhiteSpace(output))
            {
                return null;
            }

            if (output.Contains("<UnidanfeResult>"))
            {
                return output.Split(new[] { "<UnidanfeResult>", "</UnidanfeResult>" }, StringSplitOptions.None)
                            .Skip(1)
                            .FirstOrDefault()
                            ?.Trim('\r', '\n') ?? "";
            }

            return null;
        }
        /// <summary>
        /// Arquivo counts as inline XML when it contains '&lt;' and has '&gt;' after its first
        /// character. Such text is written to a new &lt;guid&gt;-dfe.xml in the temp folder and
        /// Arquivo is replaced by that path; plain paths, which have neither character, stay
        /// unchanged.
        /// </summary>
        private static void EnsureArquivoDFe(UnidanfeConfiguration configuration)
        {
            if (!string.IsNullOrEmpty(configuration.Arquivo))
            {
                if (configuration.Arquivo.IndexOf("<") > -1 && configuration.Arquivo.IndexOf(">") > 0)
                {
                    StreamWriter sw = null;
                    try
                    {
                        var arquivoTemp = Path.Combine(DefinirPastaTemp(configuration, Path.Combine(EmbeddedAssembly.CurrentDirectory, "Evvinor_EXE")), Guid.NewGuid().ToString("N") + "-dfe.xml");

                        sw = File.CreateText(arquivoTemp);
                        sw.Write(configuration.Arquivo);
                        configuration.Arquivo = arquivoTemp;
                    }
                    catch (Exception ex)
                    {
                        // Any failure to create or write the file is wrapped with the original
                        // message.
                        throw new UnidanfeException("Não foi possível gravar o XML informado na pasta temporária. Erro: " + ex.Message);
                    }
                    finally
                    {
                        if (sw != null)
                        {
                            // Closing the writer flushes its buffered text to disk.
                            sw.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resolves the PastaConfiguracao\tmp\evvinor.unidanfe folder, or the same under
        /// Evvinor_EXE when no folder is set, creating it if missing.
        /// </summary>
        private static string DefinirPastaTemp(UnidanfeConfiguration configuration, string pastaAtual)
        {
            // Whitespace-only PastaConfiguracao counts as unset. Example: "D:\cfg" gives
            // "D:\cfg\tmp\evvinor.unidanfe".
            var pastaTemp = Path.Combine(
                string.IsNullOrWhiteSpace(configuration.PastaConfiguracao)
                    ? Path.Combine(EmbeddedAssembly.CurrentDirectory, "Evvinor_EXE")
                    : configuration.PastaConfiguracao,
                "tmp",
                "evvinor.unidanfe"
            );

            if (!Directory.Exists(pastaTemp))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(pastaTemp);
            }

            return pastaTemp;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Configura o diretório a ser utilizado para a DLL buscar as configurações, dlls necessárias, etc...
        /// </summary>
        /// <param name="directory">Diretório onde está a DLL UnidanfeServices.dll</param>
        public static void ConfigureService(string directory)
        {
            // Resetting Initialized forces EmbeddedAssembly.Load to run again for the new
            // directory; the resolver is not subscribed twice.
            EmbeddedAssembly.CurrentDirectory = directory;

            Initialized = false;

            Initialize();
        }

        /// <summary>
        /// Carrega o UniDANFe
        /// </summary>
        public static void Prepare()
        {
            Initialize();
        }

        /// <summary>
        /// Executa o processo de disparo de e-mail contendo o DANFE/DANFCE e o XML do DFe.
        /// </summary>
        public static void DisparaEmail()
        {
            // An empty folder falls through to the default under Evvinor_EXE.
            DisparaEmail("");
        }

        /// <summary>
        /// Executa o processo de disparo de e-mail contendo o DANFE/DANFCE e o XML do DFe.
        /// </summary>
        /// <param name="pastaConfiguracao">Pasta onde os arquivos de configurações já foram gravados anteriormente</param>
        public static void DisparaEmail(string pastaConfiguracao)
        {
            var configuration = new UnidanfeConfiguration();
            if (!string.IsNullOrWhiteSpace(pastaConfiguracao))
            {
                configuration.PastaConfiguracao = pastaConfiguracao;
            }
            Execute(configuration, AcoesDLL.Envia_Email);
        }

        /// <summary>
        /// Executa o processo de envio de e-mail
        /// </summary>
        /// <param name="configuration">Objeto contendo toda a configuração para a execução do disparo de e-mail</param>
        public static void EnviarEmail(UnidanfeConfiguration configuration)
        {
            // The caller's configuration is used as given, except that its AcaoDLL is overwritten.
            Execute(configuration, AcoesDLL.EmailExt);
        }

        /// <summary>
        /// Executa processo do DFe
        /// </summary>
        public static void Execute(UnidanfeConfiguration configuration)
        {
            // Goes through the Dfe queue; it returns after monitor start-up unless WaitProcess is
            // set.
            Execute(configuration, AcoesDLL.Dfe);
        }

        /// <summary>
        /// Abre a janela de configuração do DFe
        /// </summary>
        public static void ShowConfigurationScreen()
        {
            ShowConfigurationScreen("");
        }

        /// <summary>
        /// Abre a janela de configuração do DFe
        /// </summary>
        /// <param name="pastaConfiguracao">Pasta onde os arquivos de configurações já foram gravados anteriormente</param>
        public static void ShowConfigurationScreen(string pastaConfiguracao)
        {
            // Each screen call starts from a fresh configuration; only the folder is copied, and
            // only when non-blank.
            var configuration = new UnidanfeConfiguration();
            if (!string.IsNullOrWhiteSpace(pastaConfiguracao))
            {
                configuration.PastaConfiguracao = pastaConfiguracao;
            }
            Execute(configuration, AcoesDLL.Configurar);
        }

        /// <summary>
        /// Abre a janela para configuração dos e-mails
        /// </summary>
        public static void ShowEmailScreen(string pastaConfiguracao = "")
        {
            var configuration = new UnidanfeConfiguration();
            if (!string.IsNullOrWhiteSpace(pastaConfiguracao))
            {
                configuration.PastaConfiguracao = pastaConfiguracao;
            }
            Execute(configuration, AcoesDLL.Emails);
        }

        /// <summary>
        /// Abre janela para gerenciar as licenças do sistema
        /// </summary>
        public static void ShowLicencaScreen(string pastaConfiguracao = "")
        {
            var configuration = new UnidanfeConfiguration();
            if (!string.IsNullOrWhiteSpace(pastaConfiguracao))
            {
                configuration.PastaConfiguracao = pastaConfiguracao;
            }
            Execute(configuration, AcoesDLL.Licencas);
        }

        /// <summary>
        /// Retorna as contas de e-mail cadastradas no UniDANFe
        /// </summary>
        public static List<ContaEmail> GetEmailAccounts()
        {
            // O console só escreve o bloco <UnidanfeResult> com o log ligado, e a saída só é lida
            // quando se aguarda o processo.
            Execute(new UnidanfeConfiguration() { AcaoDLL = AcoesDLL.InfoContasEmail, WaitProcess = true, GravaLogProcesso = true }, AcoesDLL.InfoContasEmail, out var result);
            // A missing result block leaves the result null, in which case an empty string is
            // converted instead.
            var info = (Info)(result?.ToString()) ?? (Info)"";
            return info?.ContasEmail;
        }

        /// <summary>
        /// Manutenção da conta de e-mail do UniDANFe
        /// </summary>
        public static void ManutencaoContaEmail(UnidanfeConfiguration configuration)
        {
            // Execute assigns the same action again before serializing.
            configuration.AcaoDLL = AcoesDLL.ContaEmail;

            Execute(configuration, AcoesDLL.ContaEmail);
        }
        #endregion
    }
}
