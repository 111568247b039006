using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Evvinor.WatchDog.Utility
{
    /// <summary>
    /// Auxiliar para iniciar, encontrar e encerrar processos.
    /// </summary>
    public static class ProcessUtility
    {
        /// <summary>
        /// Inicia o arquivo, com a sua própria pasta como pasta de trabalho, com os argumentos informados e, se pedido, aguarda o seu término.
        /// </summary>
        public static Process Start(string fileName, string arguments = null, bool waitForExit = false)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments ?? "") { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(fileName) });
            if (waitForExit)
                process?.WaitForExit();
            return process;
        }

        /// <summary>
        /// Encontra um processo pelo nome ou caminho do executável (com ou sem ".exe").
        /// </summary>
        public static Process FindProcess(string pathOrName)
        {
            return Process.GetProcessesByName(ProcessName(pathOrName)).FirstOrDefault();
        }

        /// <summary>
        /// Encerra todos os processos do executável informado; erros (ex.: acesso negado) são ignorados.
        /// </summary>
        public static void KillProcess(string pathOrName)
        {
            foreach (var process in Process.GetProcessesByName(ProcessName(pathOrName)))
            {
                try
                {
                    process.Kill();
                }
                catch
                {
                }
            }
        }

        private static string ProcessName(string pathOrName)
        {
            var name = Path.GetFileName(pathOrName);
            return name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        }
    }
}
