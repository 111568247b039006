using System.Diagnostics;

namespace Evvinor.WatchDog
{
    /// <summary>
    /// Registro do WatchDog no log de eventos.
    /// </summary>
    public static class Log
    {
        private static EventLog log;

        /// <summary>
        /// Registra o log de eventos em que as entradas serão escritas.
        /// </summary>
        public static void RegisterLog(EventLog eventLog)
        {
            log = eventLog;
        }

        /// <summary>
        /// Escreve a mensagem como erro ou como informação. Nunca lança exceção, pois é chamado dentro de blocos catch.
        /// </summary>
        public static void WriteEntry(string message, bool error)
        {
            try
            {
                log?.WriteEntry(message, error ? EventLogEntryType.Error : EventLogEntryType.Information);
            }
            catch
            {
            }
        }
    }
}
