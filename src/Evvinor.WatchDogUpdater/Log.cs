/*
 * Writes messages to the Windows Application event log under one fixed source. It also hooks WPF
 * dispatcher, AppDomain and unobserved-task exceptions so that each one is recorded as an error
 * entry.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Evvinor.WatchDogUpdater
{
    internal static class Log
    {
        public static void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF from ending the process, so the failure is
            // only logged.
            e.Handled = true;
            Write($"DispatcherUnhandledException: {e.Exception}", EventLogEntryType.Error);
        }

        public static void UnhandledException()
        {
            // Each call adds new handlers, so calling this twice writes every exception twice.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Write($"UnhandledException: {e.ExceptionObject}", EventLogEntryType.Error);
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                Write($"UnobservedTaskException: {e.Exception}", EventLogEntryType.Error);
                // Marking the exception observed stops it from being escalated when the faulted
                // task is finalized.
                e.SetObserved();
            };
        }

        public static void Write(string message)
        {
            Write(message, EventLogEntryType.Information);
        }

        public static void Write(string message, EventLogEntryType type)
        {
            log.WriteEntry(message, type);
        }

        public static void WriteError(Exception ex, string additionalInformation = "")
        {
            Write($"ERROR: \r\nMessage: {ex.Message}\r\n{ex}\r\nAdditional Information: {additionalInformation}", EventLogEntryType.Error);
        }

        /// <summary>
        /// Every write overload ends here, using the Application log and a fixed source name.
        /// </summary>
        private static EventLog log = new EventLog("Application")
        {
            Source = "Evvinor.WatchDogUpdater",
        };
    }
}
