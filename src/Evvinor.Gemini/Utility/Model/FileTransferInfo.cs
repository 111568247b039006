using System.IO;
using Evvinor.Model.Enum;

namespace Evvinor.Gemini.Utility.Model
{
    /// <summary>
    /// Objeto para dados de um arquivo que será enviado da estação para a nuvem
    /// </summary>
    public class FileTransferInfo
    {
        /// <summary>
        /// Nome do arquivo
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Caminho da pasta do arquivo
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Caminho completo do arquivo
        /// </summary>
        public string FileFullName { get; set; }

        /// <summary>
        /// Tipo de transferência
        /// </summary>
        public TransferType TransferType { get; set; }

        /// <summary>
        /// Percentual do arquivo transferido
        /// </summary>
        public int Percentage { get; set; }

        /// <summary>
        /// Construtor do objeto
        /// </summary>
        /// <param name="fileFullName">Caminho completo do arquivo</param>
        /// <param name="transferType">Tipo de transferência</param>
        /// <param name="percentage">Percentual de transferência</param>
        public FileTransferInfo(string fileFullName, TransferType transferType, int percentage = 0)
        {
            // File and Folder are derived once from the full path and are not kept in sync if
            // FileFullName is set later. For a full path such as C:\a\b.txt, File becomes b.txt
            // and Folder C:\a; a root path gives a null Folder.
            FileFullName = fileFullName;
            TransferType = transferType;
            Percentage = percentage;
            File = Path.GetFileName(fileFullName);
            Folder = Path.GetDirectoryName(fileFullName);
        }
    }
}
