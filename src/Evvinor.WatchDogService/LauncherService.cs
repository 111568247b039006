/*
 * Reads numbered app entries from the application settings and builds a WatchApp for each one,
 * kept in a table keyed by entry number. Dispose later walks that table to release the entries.
 * Start registers the service's event log with Log before anything else, and errors in Start or
 * Dispose are logged instead of thrown.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;
using System.ServiceProcess;
using Evvinor.WatchDog;

namespace Evvinor.WatchDogService
{
    public class LauncherService : ServiceBase, IDisposable
    {
        /// <summary>
        /// Maps the int setting index, starting at 1, to its WatchApp.
        /// </summary>
        private Hashtable watchApps;
        private Container components;

        /// <summary>
        /// Passes false, so the finalizer skips the loop that disposes the WatchApps and
        /// components.
        /// </summary>
        ~LauncherService() => Dispose(disposing: false);

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Keys run 1 to Count because Start adds them as consecutive ints from 1, so
                    // each index hits an entry. watchApps is null if Start never ran, which throws here
                    // and only gets logged.
                    for (int index = 1; index <= watchApps.Count; ++index)
                        ((WatchApp)watchApps[index]).Dispose();
                    if (components != null)
                        components.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("Dispose error: '" + ex.Message + "'", error: true);
            }
        }

        internal void Start()
        {
            try
            {
                
                // Done first, so the Log.WriteEntry calls further down this method come after the
                // registration.
                Log.RegisterLog(base.EventLog);
                watchApps = new Hashtable();
                int index = 1;

                // Stops at the first index whose appN setting is missing or whitespace. With app1,
                // app2 and app4 set, only two entries are added and app4 is never read.
                while (true)
                {
                    var path = ConfigurationManager.AppSettings[$"app{index}"];
                    var updateUrl = ConfigurationManager.AppSettings[$"app{index}UpdateUrl"];
                    
                    // TryParse leaves the value false when the setting is missing or unparsable.
                    bool.TryParse(ConfigurationManager.AppSettings[$"app{index}AllowClose"], out var allowClose);
                    bool.TryParse(ConfigurationManager.AppSettings[$"app{index}UpdateSilent"], out var updateSilent);
                    
                    var currentDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    if (string.IsNullOrWhiteSpace(path))
                        break;

                    // For example, "{CurrentDirectory}\x.exe" becomes x.exe inside the folder of
                    // the running assembly.
                    path = path.Replace("{CurrentDirectory}", currentDir);

                    // A throw here ends the loop, but entries added before it stay in the table.
                    watchApps.Add(index, new WatchApp(path, updateUrl, allowClose, updateSilent));
                    ++index;
                    Log.WriteEntry($"The dog is watching '{path}'", error: false);
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("The dog was unable to start watching '" + ex.Message + "'", error: true);
            }
        }

        public LauncherService() => ServiceName = "Evvinor.WatchDogService";
    }
}
