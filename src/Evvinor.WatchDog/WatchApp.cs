using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Evvinor.WatchDog.Utility;
using Newtonsoft.Json;

namespace Evvinor.WatchDog
{
    /// <summary>
    /// Vigia um aplicativo: inicia-o quando não está em execução, reinicia-o quando é fechado (a não ser que
    /// <c>allowClose</c>) e, com endereço de atualização, inicia o atualizador quando a versão muda.
    /// </summary>
    public class WatchApp : IDisposable
    {
        private static readonly TimeSpan WatchInterval = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Pasta do serviço: ali ficam os arquivos &lt;Name&gt;.version e a pasta do atualizador.
        /// </summary>
        private static readonly string ServiceDirectory = Path.GetDirectoryName(typeof(WatchApp).Assembly.Location);

        private readonly object sync = new object();
        private readonly string path;
        private readonly string updateUrl;
        private readonly bool allowClose;
        private readonly bool updateSilent;
        private bool forceUpdate = Configuration.ForceUpdate;
        private Process app;
        private Process updater;
        private Timer watchTimer;
        private Timer updateTimer;

        public WatchApp(string path, string updateUrl, bool allowClose, bool updateSilent)
        {
            this.path = path;
            this.updateUrl = updateUrl;
            this.allowClose = allowClose;
            this.updateSilent = updateSilent;

            lock (sync)
            {
                watchTimer = new Timer(_ => Watch(), null, TimeSpan.Zero, WatchInterval);
                if (!string.IsNullOrWhiteSpace(updateUrl))
                    updateTimer = new Timer(_ => CheckUpdate(), null, TimeSpan.Zero, UpdateInterval);
            }
        }

        private bool UpdaterRunning => updater != null && !updater.HasExited;

        /// <summary>
        /// Inicia o aplicativo quando não está em execução; depois de fechado, só com <c>allowClose</c> falso.
        /// Enquanto o atualizador roda, não o inicia: o atualizador o encerra e o reinicia.
        /// </summary>
        private void Watch()
        {
            lock (sync)
            {
                try
                {
                    if (watchTimer == null || UpdaterRunning || (app != null && (!app.HasExited || allowClose)))
                        return;

                    var relaunch = app != null;
                    app = ProcessUtility.FindProcess(path) ?? ProcessUtility.Start(path);
                    if (relaunch)
                        Log.WriteEntry($"The dog relaunched '{path}'", error: false);
                }
                catch (Exception ex)
                {
                    Log.WriteEntry($"The dog was unable to launch '{path}': '{ex.Message}'", error: true);
                }
            }
        }

        /// <summary>
        /// Consulta o <see cref="UpdateDetail"/> atual no endereço de atualização e inicia o atualizador quando a versão
        /// difere da gravada em &lt;Name&gt;.version ou quando o WatchDog força a atualização (uma vez).
        /// </summary>
        private void CheckUpdate()
        {
            try
            {
                UpdateDetail current;
                using (var client = DownloadUtility.CreateWebClient())
                    current = JsonConvert.DeserializeObject<UpdateDetail>(client.DownloadString(updateUrl));

                lock (sync)
                {
                    if (updateTimer == null || UpdaterRunning)
                        return;

                    var versionFile = Path.Combine(ServiceDirectory, current.Name + ".version");
                    var installed = File.Exists(versionFile) ? JsonConvert.DeserializeObject<UpdateDetail>(File.ReadAllText(versionFile)).Version : null;
                    if (installed == current.Version && !forceUpdate)
                        return;

                    forceUpdate = false;
                    var arguments = $"appname \"{current.Name}\" apptorestart \"{path}\" updateurl \"{current.UpdateUrl}\" " +
                        $"version \"{current.Version}\" silent {updateSilent.ToString().ToLower()}";
                    updater = Process.Start(new ProcessStartInfo(Path.Combine(ServiceDirectory, "updater", "Evvinor.WatchDogUpdater.exe"), arguments)
                    {
                        // O atualizador grava <Name>.version e reinicia o serviço na sua pasta de trabalho.
                        WorkingDirectory = ServiceDirectory,
                    });
                    Log.WriteEntry($"The dog started the update of '{current.Name}' from version '{installed}' to '{current.Version}'", error: false);
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry($"The dog was unable to check the update of '{path}': '{ex.Message}'", error: true);
            }
        }

        /// <summary>
        /// Para os timers; o aplicativo continua em execução.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                watchTimer?.Dispose();
                updateTimer?.Dispose();
                watchTimer = null;
                updateTimer = null;
            }
        }
    }
}
