using System.IO;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Objeto para realizar uma abstração das operações de arquivo
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Obter um arquivo do caminho informado
        /// </summary>
        /// <param name="path">Caminho do arquivo</param>
        /// <returns>Bytes do arquivo, caso não exista retorna nulo</returns>
        public static byte[] Get(string path) => File.Exists(path) ? File.ReadAllBytes(path) : null;

        /// <summary>
        /// Excluir um arquivo do caminho informado
        /// </summary>
        /// <param name="path">Caminho do arquivo a ser excluído</param>
        public static void Delete(string path)
        {
            // Checking existence makes deleting a missing file a no-op rather than an error.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Persistir um array de bytes em em um caminho informado, os diretórios serão criados caso não exista
        /// </summary>
        /// <param name="path">Path onde o arquivo será gerado</param>
        /// <param name="bytes">Bytes dos conteúdos do arquivo</param>
        public static void Save(string path, byte[] bytes)
        {
            // Null or empty content writes nothing and creates no folders, so an existing file at
            // that path stays as it was.
            if (bytes.IsNullOrEmpty())
            {
                return;
            }

            // CreateDirectory does nothing when the folder exists; a bare file name with no folder
            // makes GetDirectoryName return an empty string, which throws.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// Excluir todos os arquivos de uma pasta recurssivamente
        /// </summary>
        /// <param name="path">Pasta a ser limpa</param>
        public static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                // The true flag removes the folder itself along with all its contents, not only
                // the files.
                Directory.Delete(path, true);
            }
        }
    }
}
