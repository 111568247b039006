/*
 * Runs a single monitor over a folder of DFe JSON requests and executes each request through the
 * native UniDANFe session, one at a time. Create takes a named mutex for the folder. If another
 * monitor already holds it, Create returns null and Run exits with 0. Files reach Enqueue from a
 * FileSystemWatcher and from Scan, and queuedFiles removes duplicates. The Run loop drains the
 * queue with ProcessPendingQueue every five seconds, or sooner when the queue event fires.
 * ProcessFile deletes a JSON after success or after writing its .err report. Stop ends the loop on
 * signals, inactivity or recycling, and Dispose then releases the mutex and may launch a
 * replacement process.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Evvinor.Unidanfe.Console
{
    internal sealed class ConsoleMonitorService : IDisposable
    {
        private delegate bool ConsoleCtrlHandler(ConsoleCtrlType ctrlType);

        /// <summary>
        /// Values mirror the Windows console control event codes, which is why 3 and 4 are absent;
        /// the value only ends up in the stop reason text.
        /// </summary>
        private enum ConsoleCtrlType
        {
            CtrlCEvent = 0,
            CtrlBreakEvent = 1,
            CtrlCloseEvent = 2,
            CtrlLogoffEvent = 5,
            CtrlShutdownEvent = 6
        }

        private const int MaxConcurrentPrintJobs = 40;
        /// <summary>
        /// After this many successful calls the monitor stops and starts a fresh process, unless
        /// recycling is disabled.
        /// </summary>
        private const int MaxProcessedFilesBeforeRecycle = 20;
        /// <summary>
        /// Read once in Run and passed through Create into the instance.
        /// </summary>
        private const string DisableRecycleEnvironmentVariable = "UNIDANFE_MONITOR_NO_RECYCLE";
        /// <summary>
        /// Used by both the watcher and Scan, so a file only reaches the queue when its name
        /// matches this pattern and it also passes IsDfeQueueFile.
        /// </summary>
        private const string SearchPattern = "Evvinor.Unidanfe.Console_Dfe_*.json";
        /// <summary>
        /// IsInactiveExpired stops the monitor once this long has passed since the last enqueue or
        /// successful call and no files remain.
        /// </summary>
        private static readonly TimeSpan InactiveMonitorLifetime = TimeSpan.FromHours(5);
        /// <summary>
        /// Static, so the native session is entered by one thread at a time across every monitor
        /// instance in the process.
        /// </summary>
        private static readonly object nativeExecutionLock = new object();

        private readonly Thread[] workers;
        private readonly string folder;
        private readonly DfeQueueContext context;
        private readonly Mutex mutex;
        private readonly FileSystemWatcher watcher;
        /// <summary>
        /// Holds the paths that are queued or being processed, compared case-insensitively. It
        /// keeps the watcher's repeated Created and Changed events and later scans from queuing the
        /// same path twice. ProcessFile removes the key when it finishes, so a file left on disk is
        /// picked up again by the next Scan.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> queuedFiles = new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
        /// <summary>
        /// Set when something is queued or a stop is requested. It wakes the Run loop before its
        /// five-second timeout and is reset by ProcessPendingQueue.
        /// </summary>
        private readonly ManualResetEventSlim queueEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Counts queued items for WorkerLoop threads; Stop and Dispose release one extra slot per
        /// worker so that blocked waits return.
        /// </summary>
        private readonly SemaphoreSlim queueSemaphore = new SemaphoreSlim(0);
        /// <summary>
        /// Set only by Stop; WaitStopOrQueue treats it as the exit signal for the Run loop.
        /// </summary>
        private readonly ManualResetEventSlim stopEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// UTC ticks of the last activity, read and written through Interlocked so the 64-bit value
        /// is never torn.
        /// </summary>
        private long lastActivityUtcTicks;
        private int processedFiles;
        /// <summary>
        /// Set by Stop and Dispose, and volatile so workers and watcher callbacks see it without
        /// locking. Once it is set, Enqueue and ProcessFile do nothing.
        /// </summary>
        private volatile bool disposed;
        /// <summary>
        /// Set by RequestRecycleIfNeeded; Dispose then starts a replacement monitor after releasing
        /// the mutex.
        /// </summary>
        private bool restartOnDispose;
        /// <summary>
        /// Only the first reason passed to Stop is kept, and Dispose writes it to the closing log
        /// line.
        /// </summary>
        private string stopReason = "encerramento";
        private readonly bool disableRecycle;
        /// <summary>
        /// Turns true once any processed JSON asks for a process log, and then stays true, so the
        /// closing and replacement messages are logged too.
        /// </summary>
        private bool diagnosticLogEnabled;
        /// <summary>
        /// Makes sure the monitor header and the binary hashes are logged only once per process.
        /// </summary>
        private bool binariesLogged;

        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleCtrlHandler(ConsoleCtrlHandler handlerRoutine, bool add);

        /// <summary>
        /// Validates the folder, records the start as activity and starts the watcher. The caller
        /// must already own the mutex, which the instance releases in Dispose.
        /// </summary>
        private ConsoleMonitorService(string folder, Mutex mutex, bool disableRecycle)
        {
            context = DfeQueueContext.GetCurrent();
            this.folder = context.ValidateQueueFolder(folder);
            this.mutex = mutex;
            this.disableRecycle = disableRecycle;
            TouchActivity();
            workers = Enumerable.Range(0, 0).Select(i =>
            {
                Thread thread = new Thread(WorkerLoop) { IsBackground = true };
                thread.Name = "Unidanfe Console Monitor Worker " + (i + 1);
                thread.SetApartmentState(ApartmentState.STA);
                return thread;
            }).ToArray();
            // A null watcher means the folder could not be watched, so files are found only by the
            // periodic Scan in Run.
            watcher = CreateWatcher();

            foreach (Thread worker in workers)
            {
                worker.Start();
            }
        }

        /// <summary>
        /// Watches only the top level of the folder from GetWatcherFolder for name, write and
        /// creation changes. Each event calls Enqueue with its full path, and renamed files are
        /// queued under their new name.
        /// </summary>
        private FileSystemWatcher CreateWatcher()
        {
            string watcherFolder = DfeQueueContext.GetWatcherFolder(folder);
            FileSystemWatcher createdWatcher = null;

            try
            {
                createdWatcher = new FileSystemWatcher(watcherFolder, SearchPattern)
                {
                    IncludeSubdirectories = false,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime
                };
                createdWatcher.Created += (sender, e) => Enqueue(e.FullPath);
                createdWatcher.Changed += (sender, e) => Enqueue(e.FullPath);
                createdWatcher.Renamed += (sender, e) => Enqueue(e.FullPath);
                createdWatcher.EnableRaisingEvents = true;
                return createdWatcher;
            }
            catch (Exception ex) when (watcherFolder.Length >= 248 &&
                (ex is PathTooLongException || ex is ArgumentException || ex is NotSupportedException))
            {
                // Long folder paths (248 characters or more) that the watcher rejects are
                // tolerated: the monitor runs without a watcher and relies on scanning. Any other
                // failure disposes the partly built watcher and rethrows, which makes Create fail.
                createdWatcher?.Dispose();
                return null;
            }
            catch
            {
                createdWatcher?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The path must be non-blank, owned by this folder's context and a DFe queue file. It is
        /// rebuilt as folder plus file name, so the same file always gives the same key. A failed
        /// TryAdd means the path is already pending, and the duplicate is dropped. The item is put
        /// in the queue before the event and semaphore wake anyone to take it.
        /// </summary>
        internal void Enqueue(string fileName)
        {
            if (disposed || string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }

            if (!context.OwnsFile(folder, fileName))
            {
                return;
            }

            fileName = DfeQueueFiles.Combine(folder, Path.GetFileName(fileName));
            if (!UnidanfeServices.IsDfeQueueFile(fileName))
            {
                return;
            }

            if (!queuedFiles.TryAdd(fileName, 0))
            {
                return;
            }

            TouchActivity();
            queue.Enqueue(fileName);
            queueEvent.Set();
            queueSemaphore.Release();
        }

        /// <summary>
        /// Opens or creates the named mutex for the folder and asks for initial ownership. If
        /// createdNew is true this call owns it; otherwise a zero-timeout wait tries to take it
        /// without blocking.
        /// </summary>
        internal static bool TryAcquireMonitorMutex(string folder, out Mutex mutex)
        {
            DfeQueueContext.GetCurrent().ValidateQueueFolder(folder);
            bool createdNew;
            mutex = new Mutex(true, DfeQueueContext.GetMonitorMutexName(folder), out createdNew);
            if (createdNew)
            {
                return true;
            }

            try
            {
                if (mutex.WaitOne(0))
                {
                    return true;
                }
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex, left by a monitor that ended without releasing it, is still
                // acquired by this thread, so it counts as success.
                return true;
            }

            // Another live monitor owns the folder, so the handle is closed and the caller gets
            // null.
            mutex.Dispose();
            mutex = null;
            return false;
        }

        /// <summary>
        /// Opens the JSON for reading and shares only delete access. No other process can open the
        /// file for reading or writing during processing, but it can still be deleted before the
        /// handle closes. Returns null when the file is locked or access is denied, and ProcessFile
        /// then leaves the file for a later attempt.
        /// </summary>
        private static FileStream TryOpenQueueFile(string fileName)
        {
            try
            {
                return DfeQueueFiles.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Delete);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        private static string GetErrorFileName(string fileName)
        {
            // For example, Evvinor.Unidanfe.Console_Dfe_1.json gives
            // Evvinor.Unidanfe.Console_Dfe_1.json.err in the same folder.
            return fileName + ".err";
        }

        /// <summary>
        /// Writes a text report next to the JSON with the UTC time, process id, origin, id, XML,
        /// PDF, configuration folder, last DFEEXECUTA result and the full exception. A null
        /// configuration gives blank fields, and a null context gives the default origin text.
        /// Returns true only if the report was written, which is what lets ProcessFile delete the
        /// failed JSON. A write failure is logged and returns false, so the JSON stays on disk.
        /// </summary>
        internal static bool WriteErrorFile(string fileName, Evvinor.Unidanfe.Configurations.UnidanfeConfiguration configuration, Exception ex, DfeQueueContext context = null)
        {
            try
            {
                string errorFileName = GetErrorFileName(fileName);
                string content =
                    $"UTC={DateTime.UtcNow:O}{Environment.NewLine}" +
                    $"PID={Process.GetCurrentProcess().Id}{Environment.NewLine}" +
                    $"Origem={context?.Diagnostic ?? "não informada"}{Environment.NewLine}" +
                    $"Id={Path.GetFileNameWithoutExtension(fileName)}{Environment.NewLine}" +
                    $"JSON={fileName}{Environment.NewLine}" +
                    $"XML={configuration?.Arquivo}{Environment.NewLine}" +
                    $"PDF={configuration?.NomePDF}{Environment.NewLine}" +
                    $"PastaConfiguracao={configuration?.PastaConfiguracao}{Environment.NewLine}" +
                    $"DFEEXECUTA={UnidanfeServicesConsole.LastStartProcessResult?.ToString() ?? "não executado"}{Environment.NewLine}" +
                    $"Excecao={ex}{Environment.NewLine}";
                DfeQueueFiles.WriteAllText(errorFileName, content);
                ConsoleWriter.WriteLine(() => "ERRO_ASSINCRONO criado=" + errorFileName +
                    " id=" + Path.GetFileNameWithoutExtension(fileName) +
                    " xml=" + configuration?.Arquivo +
                    " pdf=" + configuration?.NomePDF,
                    configuration);
                return true;
            }
            catch (Exception notificationEx)
            {
                ConsoleWriter.WriteLine(notificationEx, configuration);
                return false;
            }
        }

        /// <summary>
        /// Handles one queued path: it opens the file, deserializes it, checks the action, runs the
        /// native call under the static lock and then deletes the JSON. The file is deleted only
        /// after success or after its .err report was written. A locked file, a non-DFe request or
        /// a failed report stays on disk, and the queuedFiles key is removed in every case so a
        /// later Scan can queue it again.
        /// </summary>
        internal void ProcessFile(string fileName)
        {
            if (disposed || !context.OwnsFile(folder, fileName))
            {
                return;
            }

            // Rebuilds the key the same way Enqueue does, so the finally block removes exactly the
            // entry that Enqueue added.
            fileName = DfeQueueFiles.Combine(folder, Path.GetFileName(fileName));
            if (!DfeQueueFiles.Exists(fileName))
            {
                // A file that is gone has nothing to process, but its key leaves queuedFiles as in
                // the finally block.
                queuedFiles.TryRemove(fileName, out _);
                return;
            }

            Evvinor.Unidanfe.Configurations.UnidanfeConfiguration configuration = null;
            bool processed = false;
            FileStream stream = null;

            try
            {
                // The stream stays open until the finally block, so the file stays locked against
                // other readers and writers for the whole native call.
                stream = TryOpenQueueFile(fileName);
                if (stream == null)
                {
                    ConsoleWriter.WriteLine(() => "Monitor waiting locked file: " + fileName, configuration);
                    return;
                }

                // leaveOpen is true, so disposing the reader does not close the stream that holds
                // the file; a byte order mark, if present, overrides UTF-8.
                using (StreamReader jsonReader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                {
                    configuration = Newtonsoft.Json.JsonConvert.DeserializeObject<Evvinor.Unidanfe.Configurations.UnidanfeConfiguration>(jsonReader.ReadToEnd());
                }
                // A JSON null gives no configuration. It is turned into an exception so that an
                // .err report is written and the file is removed.
                if (configuration == null)
                {
                    throw new InvalidOperationException("Arquivo de configuração inválido: " + fileName);
                }

                // Files with other actions are left on disk: processed stays false, so the file is
                // not deleted.
                if (configuration.AcaoDLL != Enumerations.AcoesDLL.DFE)
                {
                    ConsoleWriter.WriteLine(() => "Monitor ignored non-DFe file: " + fileName, configuration);
                    return;
                }

                Enumerations.AcoesDLL acao = Enumerations.AcoesDLL.DFE;

                // The first request with GravaLogProcesso on turns on the monitor-level log and,
                // once per process, logs the monitor header and the binary comparison.
                if (configuration.GravaLogProcesso)
                {
                    diagnosticLogEnabled = true;
                    if (!binariesLogged)
                    {
                        binariesLogged = true;
                        ConsoleWriter.WriteLine(() => $"MONITOR {context.Diagnostic} pastaFila={folder} observacao={(watcher == null ? "varredura" : "watcher+varredura")} inicioUtc={Process.GetCurrentProcess().StartTime.ToUniversalTime():O} exe={Process.GetCurrentProcess().MainModule.FileName} diretorio={AppDomain.CurrentDomain.BaseDirectory} recycle={(disableRecycle ? "desabilitado" : MaxProcessedFilesBeforeRecycle.ToString())}", configuration);
                        NativeBinaryDiagnostics.LogComparison(configuration);
                    }
                }

                // contador shows processedFiles + 1, the number this call will get if it succeeds;
                // with 3 earlier successes it logs 4.
                ConsoleWriter.WriteLine(() =>
                    $"CHAMADA inicio {context.Diagnostic} id={Path.GetFileNameWithoutExtension(fileName)} json={fileName} " +
                    $"xml={configuration.Arquivo} pdf={configuration.NomePDF} configuracao={configuration.Configuracao} " +
                    $"pastaConfiguracao={configuration.PastaConfiguracao} contador={processedFiles + 1} waitProcess={configuration.WaitProcess}",
                    configuration);
                if (!configuration.WaitProcess)
                {
                    ConsoleWriter.WriteLine("CHAMADA assíncrona: ERP liberado após enfileirar; consulte o PDF e eventual .json.err para o resultado", configuration);
                }

                // A sessão nativa usa estado compartilhado; cada JSON é executado atomicamente.
                lock (nativeExecutionLock)
                {
                    UnidanfeServicesConsole.Execute(acao, configuration, true);
                }
                ConsoleWriter.WriteLine(() => $"CHAMADA sucesso id={Path.GetFileNameWithoutExtension(fileName)} json={fileName} contador={processedFiles + 1}", configuration);
                // Success refreshes the inactivity clock, counts toward recycling and may call
                // Stop. processed is set afterwards, so the file is still deleted in the finally
                // block.
                TouchActivity();
                processedFiles++;
                RequestRecycleIfNeeded();
                processed = true;
            }
            catch (Exception ex)
            {
                ConsoleWriter.WriteLine(ex, configuration);
                // Every failure, deserialization and native errors included, becomes an .err
                // report, and processed records whether that report was written.
                processed = WriteErrorFile(fileName, configuration, ex, context);
            }
            finally
            {
                try
                {
                    if (processed && DfeQueueFiles.Exists(fileName))
                    {
                        DfeQueueFiles.Delete(fileName);
                    }
                }
                catch { /* o próximo scan pode tratar ou ignorar se o processo continuar bloqueado */ }
                finally
                {
                    // The stream is closed only after the delete; because it was opened with
                    // FileShare.Delete, the file can be deleted while the handle is still open.
                    stream?.Dispose();
                    byte removedByte;
                    queuedFiles.TryRemove(fileName, out removedByte);
                }
            }
        }

        /// <summary>
        /// Checks the in-memory queue and key set first, and lists the folder only when both are
        /// empty. A listing failure counts as pending, so an unreadable folder never triggers an
        /// inactivity stop.
        /// </summary>
        private bool HasPendingFiles()
        {
            if (!queue.IsEmpty || !queuedFiles.IsEmpty)
            {
                return true;
            }

            try
            {
                return DfeQueueFiles.GetFiles(folder, SearchPattern).Any();
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// True only when the monitor is not stopped, at least InactiveMonitorLifetime has passed
        /// since the last activity, and nothing is pending. A last activity 5 h 1 min ago with an
        /// empty folder returns true; 4 h 59 min ago returns false whatever is in the folder.
        /// </summary>
        private bool IsInactiveExpired()
        {
            if (disposed)
            {
                return false;
            }

            DateTime lastActivityUtc = new DateTime(Interlocked.Read(ref lastActivityUtcTicks), DateTimeKind.Utc);
            if (DateTime.UtcNow - lastActivityUtc < InactiveMonitorLifetime)
            {
                return false;
            }

            return !HasPendingFiles();
        }

        /// <summary>
        /// Queues every matching file, oldest creation time first, so requests are served roughly
        /// in arrival order; Enqueue drops the ones already pending.
        /// </summary>
        internal void Scan()
        {
            try
            {
                foreach (string fileName in DfeQueueFiles.GetFiles(folder, SearchPattern)
                    .OrderBy(DfeQueueFiles.GetCreationTimeUtc))
                {
                    Enqueue(fileName);
                }
            }
            catch
            {
                // O watcher é apenas otimização; a varredura periódica mantém a queue resiliente.
            }
        }

        /// <summary>
        /// Each semaphore slot is either a queued path or a wake-up from Stop or Dispose, so
        /// disposed is checked after every wait. An empty TryDequeue just loops, which happens when
        /// ProcessPendingQueue took the item first. Exceptions go to ConsoleWriter and the loop
        /// keeps going.
        /// </summary>
        private void WorkerLoop()
        {
            while (!disposed)
            {
                try
                {
                    queueSemaphore.Wait();
                    if (disposed)
                    {
                        break;
                    }

                    if (queue.TryDequeue(out string fileName))
                    {
                        ProcessFile(fileName);
                    }
                }
                catch (Exception ex)
                {
                    ConsoleWriter.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// With MaxProcessedFilesBeforeRecycle at 20, the 20th successful call sets
        /// restartOnDispose and stops the monitor. The count is never reset, because a new process
        /// takes over.
        /// </summary>
        private void RequestRecycleIfNeeded()
        {
            if (disableRecycle || processedFiles < MaxProcessedFilesBeforeRecycle)
            {
                return;
            }

            restartOnDispose = true;
            Stop("recycle");
        }

        private void StartReplacementMonitor()
        {
            try
            {
                // The replacement gets the same folder through the --monitor argument, the form
                // that Run is expected to be reached with. It is this console's own exe (not the
                // process's main module, which under Mono is the mono binary).
                ProcessStartInfo startInfo = new ProcessStartInfo(typeof(ConsoleMonitorService).Assembly.Location,
                    "--monitor \"" + folder + "\"")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                };
                Process replacement = Process.Start(startInfo);
                // Logged with a configuration built from diagnosticLogEnabled, so this line
                // appears only if some request in this process turned logging on.
                ConsoleWriter.WriteLine(() => $"MONITOR substitutoPid={replacement?.Id} {context.Diagnostic} pastaFila={folder}",
                    new Evvinor.Unidanfe.Configurations.UnidanfeConfiguration { GravaLogProcesso = diagnosticLogEnabled });
            }
            catch (Exception ex)
            {
                ConsoleWriter.WriteLine(ex);
            }
        }

        private void TouchActivity()
        {
            Interlocked.Exchange(ref lastActivityUtcTicks, DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// Validates and creates the folder before taking the mutex, and returns null when another
        /// monitor owns it. If the constructor throws, the mutex is released and closed so a later
        /// attempt can take it.
        /// </summary>
        internal static ConsoleMonitorService Create(string folder, bool disableRecycle)
        {
            folder = DfeQueueContext.GetCurrent().ValidateQueueFolder(folder);
            DfeQueueFiles.CreateDirectory(folder);
            if (!TryAcquireMonitorMutex(folder, out Mutex monitorMutex))
            {
                return null;
            }

            try
            {
                return new ConsoleMonitorService(folder, monitorMutex, disableRecycle);
            }
            catch
            {
                monitorMutex.ReleaseMutex();
                monitorMutex.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Workers and the Run loop are woken before the native session is killed. The mutex is
        /// released before a replacement is launched, so the new process can acquire it.
        /// ReleaseMutex is wrapped because it throws when the calling thread does not own the
        /// mutex; Run disposes the service on the thread that created it in Create.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            ConsoleWriter.WriteLine(() => $"MONITOR fimUtc={DateTime.UtcNow:O} motivo={stopReason} processados={processedFiles}",
                new Evvinor.Unidanfe.Configurations.UnidanfeConfiguration { GravaLogProcesso = diagnosticLogEnabled });
            watcher?.Dispose();
            queueEvent?.Set();

            for (int i = 0; i < workers.Length; i++)
            {
                queueSemaphore.Release();
            }

            UnidanfeServicesConsole.Kill(diagnosticLogEnabled);
            try { mutex?.ReleaseMutex(); } catch { }
            mutex?.Dispose();
            queueEvent?.Dispose();
            stopEvent?.Dispose();
            if (restartOnDispose)
            {
                StartReplacementMonitor();
            }
        }

        /// <summary>
        /// Drains the queue on the calling thread until it is empty or a stop is requested. The
        /// event is reset afterwards and set again if items arrived in the meantime, so a file
        /// queued during the drain still ends the next wait at once.
        /// </summary>
        public void ProcessPendingQueue()
        {
            while (!disposed && queue.TryDequeue(out string fileName))
            {
                ProcessFile(fileName);
            }

            queueEvent.Reset();
            if (!queue.IsEmpty)
            {
                queueEvent.Set();
            }
        }

        /// <summary>
        /// Entry point for monitor mode. It returns 0 both when another monitor already owns the
        /// folder and after a normal stop, and throws on a blank folder. It scans and drains once,
        /// then repeats scan and drain on every wake-up (at most five seconds apart) and stops
        /// after the inactivity limit. The loop ends only when Stop sets stopEvent.
        /// </summary>
        public static int Run(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                throw new ArgumentException("Informe a pasta temporária a ser monitorada.");
            }

            // Recycling is disabled only when the variable is exactly 1, compared ordinally.
            bool disableRecycle = string.Equals(
                Environment.GetEnvironmentVariable(DisableRecycleEnvironmentVariable), "1", StringComparison.Ordinal);

            using (ConsoleMonitorService service = Create(folder, disableRecycle))
            {
                if (service == null)
                {
                    return 0;
                }

                // Cancelling the key press keeps the process alive, so the loop can end normally
                // and Dispose can run.
                ConsoleCancelEventHandler cancelHandler = (sender, e) =>
                {
                    e.Cancel = true;
                    service.Stop("Ctrl+C");
                };
                EventHandler exitHandler = (sender, e) => service.Stop("ProcessExit");
                // Returning true marks the console event as handled. The delegate is held in a
                // local that is used again when unregistering, which keeps it from being collected
                // while native code may still call it.
                ConsoleCtrlHandler consoleCtrlHandler = ctrlType =>
                {
                    service.Stop("sinal " + ctrlType);
                    return true;
                };

                System.Console.CancelKeyPress += cancelHandler;
                AppDomain.CurrentDomain.ProcessExit += exitHandler;
                SetConsoleCtrlHandler(consoleCtrlHandler, true);

                service.Scan();
                service.ProcessPendingQueue();
                while (!service.WaitStopOrQueue(TimeSpan.FromSeconds(5)))
                {
                    service.Scan();
                    service.ProcessPendingQueue();
                    if (service.IsInactiveExpired())
                    {
                        service.Stop("inatividade");
                    }
                }

                // Handlers are removed before the using block disposes the service, so a late
                // signal does not call Stop on a disposed instance.
                SetConsoleCtrlHandler(consoleCtrlHandler, false);
                AppDomain.CurrentDomain.ProcessExit -= exitHandler;
                System.Console.CancelKeyPress -= cancelHandler;
            }

            return 0;
        }
        /// <summary>
        /// Can be called more than once and from signal handlers; only the first call records its
        /// reason. It sets both events so the Run loop exits at once, and releases one semaphore
        /// slot per worker thread.
        /// </summary>
        public void Stop(string reason = "solicitação externa")
        {
            if (!disposed)
            {
                stopReason = reason;
            }
            disposed = true;
            stopEvent.Set();
            queueEvent.Set();
            for (int i = 0; i < workers.Length; i++)
            {
                queueSemaphore.Release();
            }
        }
        public bool WaitStop(TimeSpan timeout) => stopEvent.Wait(timeout);

        /// <summary>
        /// WaitAny returns the lowest signalled index, so when both events are set the stop wins. A
        /// queue signal or a timeout returns false and the loop goes on.
        /// </summary>
        public bool WaitStopOrQueue(TimeSpan timeout)
            => WaitHandle.WaitAny(new[] { stopEvent.WaitHandle, queueEvent.WaitHandle }, timeout) == 0;
    }
    /// <summary>
    /// Writes timestamped trace lines to the console and to Evvinor.Unidanfe.Console.err in the
    /// application folder, only for configurations with GravaLogProcesso set.
    /// </summary>
    internal static class ConsoleWriter
    {
        private static readonly object writeLock = new object();
        private const string filename = "Evvinor.Unidanfe.Console.err";
        /// <summary>
        /// Appends under a process-wide lock and retries up to 10 times with 20 ms pauses (about
        /// 200 ms) while another process holds the file. Access denied gives up at once, and a line
        /// that still fails is dropped.
        /// </summary>
        private static void WriteFile(string line)
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    lock (writeLock)
                    {
                        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename), line);
                    }
                    break;
                }
                catch (IOException)
                {
                    Thread.Sleep(20);
                }
                catch (UnauthorizedAccessException)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Passes a configuration with logging off, so IsEnabled is false and this overload writes
        /// nothing.
        /// </summary>
        public static void WriteLine(string line)
        {
            WriteLine(line, new Evvinor.Unidanfe.Configurations.UnidanfeConfiguration { GravaLogProcesso = false });
        }

        /// <summary>
        /// Builds the text only when logging is enabled, so disabled requests pay no formatting
        /// cost; a factory that throws is reported by its message instead.
        /// </summary>
        public static void WriteLine(Func<string> lineFactory, Evvinor.Unidanfe.Configurations.UnidanfeConfiguration configuration)
        {
            if (!IsEnabled(configuration) || lineFactory == null)
            {
                return;
            }

            try
            {
                WriteLine(lineFactory(), configuration);
            }
            catch (Exception ex)
            {
                WriteLine("Falha ao produzir diagnóstico: " + ex.Message, configuration);
            }
        }

        public static void WriteLine(string line, Evvinor.Unidanfe.Configurations.UnidanfeConfiguration configuration)
        {
            if (!IsEnabled(configuration))
            {
                return;
            }
            try
            {
                // Prefixes the UTC time to the millisecond and the process id, and appends the
                // newline the file append needs.
                line = string.Format("{0:yyyy-MM-ddTHH:mm:ss.fffZ} PID={1} => {2}{3}", DateTime.UtcNow, Process.GetCurrentProcess().Id, line, Environment.NewLine);
                System.Console.Write(line);

                WriteFile(line);
            }
            catch
            {
                // Trace diagnóstico não deve interromper processamento
            }
        }

        /// <summary>
        /// A null configuration counts as disabled.
        /// </summary>
        public static bool IsEnabled(Evvinor.Unidanfe.Configurations.UnidanfeConfiguration configuration)
        {
            return configuration?.GravaLogProcesso ?? false;
        }
        /// <summary>
        /// Like the string overload without a configuration, this writes nothing.
        /// </summary>
        public static void WriteLine(Exception exception)
        {
            WriteLine(exception, new Evvinor.Unidanfe.Configurations.UnidanfeConfiguration { GravaLogProcesso = false });
        }
        /// <summary>
        /// Writes one line for each exception in the InnerException chain, outermost first; the
        /// hash code lets lines for the same object be matched.
        /// </summary>
        public static void WriteLine(Exception exception, Evvinor.Unidanfe.Configurations.UnidanfeConfiguration configuration)
        {
            if (!IsEnabled(configuration) || exception == null)
            {
                return;
            }
            do
            {
                WriteLine(string.Format("ERRO: \t: {0}:{1}", exception.GetHashCode(), exception), configuration);
                exception = exception.InnerException;
            } while (exception != null);
        }
    }
    internal static class NativeBinaryDiagnostics
    {
        /// <summary>
        /// Describes each binary in the application folder and, when PastaOriginal is set, the file
        /// of the same name there. Differing versions or hashes between the two copies then appear
        /// next to each other in the log.
        /// </summary>
        internal static void LogComparison(Evvinor.Unidanfe.Configurations.UnidanfeConfiguration configuration)
        {
            if (!ConsoleWriter.IsEnabled(configuration))
            {
                return;
            }
            string[] names = { "Evvinor.Unidanfe.Console.exe", "Evvinor.Unidanfe.dll", "Newtonsoft.Json.dll", "unidanfe_dfe.dll" };
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                ConsoleWriter.WriteLine(() => Describe(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)), configuration);
                if (!string.IsNullOrWhiteSpace(configuration?.PastaOriginal))
                {
                    ConsoleWriter.WriteLine(() => Describe(Path.Combine(configuration.PastaOriginal, name)), configuration);
                }
            }
        }

        /// <summary>
        /// Returns the path, file version, size in bytes and SHA-256 as uppercase hex without
        /// dashes, or a line marking the file absent. The length is read from the same stream after
        /// hashing.
        /// </summary>
        private static string Describe(string path)
        {
            if (!File.Exists(path))
            {
                return "BINARIO arquivo=" + path + " ausente";
            }
            using (FileStream stream = File.OpenRead(path))
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                string hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
                string version = FileVersionInfo.GetVersionInfo(path).FileVersion;
                return string.Format("BINARIO arquivo={0} versao={1} tamanho={2} SHA256={3}", path, version, stream.Length, hash);
            }
        }
    }
}
