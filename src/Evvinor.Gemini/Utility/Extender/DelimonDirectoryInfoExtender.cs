using System.Linq;
using Delimon.Win32.IO;

namespace Evvinor.Gemini.Utility.Extender
{
    /// <summary>
    /// Objeto para adicionar funcionalidades a biblioteca Deminon.Win32.IO.DirectoryInfo
    /// </summary>
    public static class DelimonDirectoryInfoExtender
    {
        /// <summary>
        /// Listar os sub-diretórios com nome válido do diretório
        /// </summary>
        /// <param name="directory">Instância de um diretório</param>
        /// <returns>Lista de sub-diretórios do diretório na qual o objeto vinculado</returns>
        public static string[] GetSafeDirectories(this DirectoryInfo directory) => directory.GetDirectories().Where(ddi => !string.IsNullOrWhiteSpace(ddi.Name)).Select(ddi => ddi.FullName).ToArray();
    }
}
