/*
 * A WPF window that downloads an update installer from command-line arguments, runs it, restarts
 * the target application and records the outcome in a JSON ".version" file. The constructor starts
 * StartDownload on a pool thread. StartDownload kills the target and begins an asynchronous
 * download to a temp file. DownloadFileCompleted then runs UpdateApplication, or logs the error or
 * cancellation, and exits. Exit restarts the target only when it is given an exception, and uses
 * that exception's HResult as the exit code. Closing the window cancels the download.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using Evvinor.WatchDog;
using Evvinor.WatchDog.Utility;

namespace Evvinor.WatchDogUpdater
{
    public partial class MainWindow : Window
    {
        #region Private Fields

        private Dictionary<string, string> _args;
        private bool? _silent;
        private string _tempFile;
        private WebClient Client;

        #endregion Private Fields

        #region Private Properties

        private string AppName => Args["appname"];

        private string AppToRestart => Args["apptorestart"];

        /// <summary>
        /// Pairs the arguments after the executable path into lowercased keys, e.g. "AppName Foo
        /// Version 2" gives {"appname":"Foo","version":"2"}. An odd count makes commandLineArgs[i +
        /// 1] throw, and a repeated key makes Add throw. A key that is never passed makes the
        /// properties below throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> Args
        {
            get
            {
                if (_args == null)
                {
                    _args = new Dictionary<string, string>();
                    var commandLineArgs = Environment.GetCommandLineArgs();
                    for (int i = 1; i < commandLineArgs.Length; i += 2)
                    {
                        _args.Add(commandLineArgs[i].ToLower(), commandLineArgs[i + 1]);
                    }
                }

                return _args;
            }
        }

        /// <summary>
        /// An unparseable value leaves silent false, and the result is cached after the first read.
        /// </summary>
        private bool Silent
        {
            get
            {
                if (!_silent.HasValue)
                {
                    bool.TryParse(Args["silent"], out bool silent);
                    _silent = silent;
                }

                return _silent.Value;
            }
        }

        private string TempFile
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_tempFile))
                {
                    _tempFile = Path.GetTempPath();

                    var split = Uri.ToString().Split(new char[] { '/', '?' });
                    var fileName = split[split.Length - 2];

                    _tempFile = Path.Combine(_tempFile, fileName);
                }

                return _tempFile;
            }
        }

        /// <summary>
        /// A new Uri is built from the argument on every access.
        /// </summary>
        private Uri Uri => new Uri(Args["updateurl"]);

        private string Version => Args["version"];

        #endregion Private Properties

        #region Private Methods

        /// <summary>
        /// The target was killed before the download, so on failure it is started again. A null
        /// exception gives exit code 0. When an Application exists, the exit runs on its dispatcher
        /// because callers are on background threads.
        /// </summary>
        private void Exit(Exception exception = null)
        {
            if (exception != null)
            {
                ProcessUtility.Start(AppToRestart);
            }

            Application app = Application.Current;
            if (app == null)
            {
                Environment.Exit(exception?.HResult ?? default);
            }
            else
            {
                app.Dispatcher.Invoke(() => Environment.Exit(exception?.HResult ?? default));
            }
        }

        private string ArgsAsString()
        {
            var args = "";

            foreach (var arg in Environment.GetCommandLineArgs())
            {
                args += arg + " ";
            }

            return args.Trim();
        }

        /// <summary>
        /// Closing the window raises Window_Closed, which cancels the download.
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Deseja cancelar a atualização?", "Cancelar?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        private void DeleteTempFile()
        {
            FileInfo file = new FileInfo(TempFile);
            if (file.Exists)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// On success, UpdateApplication ends the process through Exit. The cleanup below therefore
        /// runs after errors, after cancellation, or when the temp file was missing. A cancellation
        /// becomes an OperationCanceledException, so Exit still restarts the target.
        /// </summary>
        private async void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                LogError(e.Error);
            }
            else if (!e.Cancelled)
            {
                await UpdateApplication();
            }
            else if (e.Cancelled)
            {
                Log.Write("Download Cancelled");
            }

            DeleteTempFile();
            Exit(e.Error ?? (e.Cancelled ? new OperationCanceledException() : null));
        }

        /// <summary>
        /// Byte counts are divided by 1024 twice for the label. For example, 5,242,880 of
        /// 10,485,760 bytes shows "5.00mb de 10.00mb", and the bar shows the percentage truncated
        /// to 50.
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                double bytesIn = double.Parse(e.BytesReceived.ToString()) / 1024;
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString()) / 1024;
                double percentage = bytesIn / totalBytes * 100;

                lbl.Content = $"Baixados {bytesIn / 1024:0.00}mb de {totalBytes / 1024:0.00}mb";
                prb.Value = int.Parse(Math.Truncate(percentage).ToString());
            });
        }

        private void LogError(Exception ex)
        {
            Log.WriteError(ex, ArgsAsString());
        }

        private void SaveUpdateInfo(bool success)
        {
            var updateDetail = new UpdateDetail
            {
                Name = AppName,
                Version = success ? Version : "0",
                UpdateUrl = Uri.ToString(),
                Silent = Silent,
                LastUpdatedSuccessfully = success,
            };

            string updateInfoFile = Directory.GetCurrentDirectory().Replace("\\updater", "");
            updateInfoFile = Path.Combine(updateInfoFile, updateDetail.Name + ".version");

            string jsonUpdateDetail = JsonConvert.SerializeObject(updateDetail);

            Log.Write($"Save '{updateDetail.Name}.version' to '{updateInfoFile}'.");

            File.WriteAllText(updateInfoFile, jsonUpdateDetail);
        }

        private void SetTopmost(bool value)
        {
            Application.Current.Dispatcher.Invoke(() => Topmost = value);
        }

        /// <summary>
        /// DownloadFileAsync returns at once, so this catch only covers setup failures. Download
        /// errors arrive in DownloadFileCompleted instead.
        /// </summary>
        private async System.Threading.Tasks.Task StartDownload()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    Log.Write("Download started");
                    ProcessUtility.KillProcess(AppToRestart);
                    DeleteTempFile();
                    Client = DownloadUtility.CreateWebClient();
                    Client.DownloadProgressChanged += DownloadProgressChanged;
                    Client.DownloadFileCompleted += DownloadFileCompleted;
                    Client.DownloadFileAsync(Uri, TempFile);
                }
                catch (Exception ex)
                {
                    Log.WriteError(ex, "Ocorreu um erro ao realizar o download da atualização do " + AppToRestart);
                    Exit(ex);
                }
            });
        }

        /// <summary>
        /// Does nothing when the temp file is absent, leaving the caller to clean up and exit.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateApplication()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    Log.Write("Update process started.\r\nArguments: " + ArgsAsString());

                    if (new FileInfo(TempFile).Exists)
                    {
                        // The window stops being topmost while the installer runs, and is restored
                        // afterwards.
                        SetTopmost(false);
                        ProcessUtility.Start(TempFile, Silent ? "/SILENT" : "", true);
                        Log.Write("Update process trying to restart \"" + AppToRestart + "\".");
                        ProcessUtility.Start(AppToRestart);
                        // The pause gives the restarted target a second before the watchdog
                        // service process is checked and, if it is missing, started.
                        System.Threading.Tasks.Task.Delay(1000).Wait();
                        if (ProcessUtility.FindProcess("Evvinor.WatchDogService.exe") == null)
                        {
                            Log.Write("Update process trying to restart \"Evvinor.WatchDogService.exe\".");
                            ProcessUtility.Start("Evvinor.WatchDogService.exe");
                        }
                        else
                        {
                            Log.Write("\"Evvinor.WatchDogService.exe\" already running.");
                        }
                        SetTopmost(true);
                        SaveUpdateInfo(true);
                        Log.Write("Update process successfully finished. App version: " + Version);
                        Exit();
                    }
                }
                catch (Exception ex)
                {
                    // Failure is recorded in the ".version" file with version "0" before exiting
                    // with the exception.
                    Log.Write($"Update process error: {ex.Message}\r\n{ex}\r\nArguments \"{ArgsAsString()}\".");
                    SaveUpdateInfo(false);
                    Exit(ex);
                }
            });
        }

        /// <summary>
        /// Cancelling makes WebClient raise DownloadFileCompleted as cancelled, which leads to
        /// Exit. Any exception during this cleanup is swallowed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (Client != null)
                {
                    Client.CancelAsync();
                    Client.Dispose();
                    Client = null;
                }

                DeleteTempFile();
            }
            catch
            {
            }
        }

        #endregion Private Methods

        /// <summary>
        /// The download runs on a pool thread so the constructor returns and the window can show.
        /// Any exception here is only logged, and the window stays open.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                Log.UnhandledException();

                txtText.Text = $"Aguarde enquanto atualizamos o aplicativo \"{AppName}\". A aplicação será reiniciada assim que " +
                    "o processo de atualização for concluído.";
                Title = $"Atualizando \"{AppName}\"";

                System.Threading.Tasks.Task.Run(async () =>
                {
                    await StartDownload();
                });
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }
    }
}
