using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Evvinor.Unidanfe
{
    /// <summary>
    /// Identidade do processo atual e regras da pasta de fila de DF-e: cada processo publica seus
    /// pedidos numa subpasta própria (fila_&lt;pid&gt;) da pasta temporária, consumida pelo monitor do
    /// console.
    /// </summary>
    internal sealed class DfeQueueContext
    {
        private const string QueueFolderPrefix = "fila_";
        private static readonly Lazy<DfeQueueContext> current = new Lazy<DfeQueueContext>(() => new DfeQueueContext());
        private readonly int processId;

        private DfeQueueContext()
        {
            using (var process = Process.GetCurrentProcess())
            {
                processId = process.Id;
                Diagnostic = $"pid={process.Id} processo={process.ProcessName} usuario={Environment.UserDomainName}\\{Environment.UserName} sessao={process.SessionId}";
            }
        }

        /// <summary>
        /// Origem (pid, processo, usuário, sessão) para os logs e o arquivo .err
        /// </summary>
        public string Diagnostic { get; }

        public static DfeQueueContext GetCurrent() => current.Value;

        private static string Normalize(string folder)
        {
            return Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Subpasta de fila deste processo dentro da pasta temporária
        /// </summary>
        public string GetQueueFolder(string pastaTemp)
        {
            return Normalize(Path.Combine(pastaTemp, QueueFolderPrefix + processId));
        }

        /// <summary>
        /// Devolve o caminho completo da pasta de fila (de qualquer processo); uma pasta vazia ou que
        /// não é de fila gera ArgumentException.
        /// </summary>
        public string ValidateQueueFolder(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                throw new ArgumentException("Informe a pasta da fila do UniDANFe.");
            }

            var queueFolder = Normalize(folder);
            var name = Path.GetFileName(queueFolder);
            if (!name.StartsWith(QueueFolderPrefix, StringComparison.OrdinalIgnoreCase) ||
                !int.TryParse(name.Substring(QueueFolderPrefix.Length), out _))
            {
                throw new ArgumentException("A pasta '" + folder + "' não é uma pasta de fila do UniDANFe.");
            }

            return queueFolder;
        }

        /// <summary>
        /// Verdadeiro só quando o arquivo está diretamente na pasta informada
        /// </summary>
        public bool OwnsFile(string folder, string fileName)
        {
            if (string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            return string.Equals(Path.GetDirectoryName(Path.GetFullPath(fileName)), Normalize(folder), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Pasta na forma aceita pelo FileSystemWatcher
        /// </summary>
        public static string GetWatcherFolder(string folder) => Normalize(folder);

        /// <summary>
        /// Nome do mutex do monitor da pasta: todo processo calcula o mesmo nome para a mesma pasta, sem
        /// separadores de caminho (hash do caminho completo).
        /// </summary>
        public static string GetMonitorMutexName(string folder)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Normalize(folder)));
                return "Evvinor.Unidanfe.Monitor." + BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}
