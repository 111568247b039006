using Evvinor.Model.Gemini.Basic;
using Delimon.Win32.IO;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Classe para utilizações compartilhadas em rotinas de segurança da estação de trabalho
    /// </summary>
    public static class WorkstationSecurity
    {
        /// <summary>
        /// Prefixo do nome de arquivos de controle
        /// </summary>
        private const string _fileNamePrefix = "_";

        /// <summary>
        /// Sufixo do nome de arquivos de controle
        /// </summary>
        private const string _fileNameSuffix = "_Gemini.txt";

        /// <summary>
        /// Tamanho da concatenação do prefixo e sufixo do nome de arquivos
        /// </summary>
        private static readonly int _prefixAndSuffixLength = _fileNamePrefix.Length + _fileNameSuffix.Length;

        /// <summary>
        /// Montar o caminho para a criação do arquivo de segurança da estação de trabalho
        /// </summary>
        /// <param name="folder">Pasta mapeada</param>
        /// <returns></returns>
        public static string GetFilePath(WorkstationFolderEntity folder)
        {
            // For example, identifier "abc" gives <folder>\_abc_Gemini.txt.
            return Path.Combine(folder.Path, _fileNamePrefix + folder.PublicIdentifier + _fileNameSuffix);
        }

        /// <summary>
        /// Verificar se o arquivo de controle da estação de trabalho correta
        /// </summary>
        /// <param name="folder">Pasta mapeada</param>
        /// <param name="fileName">Nome do arquivo</param>
        /// <returns></returns>
        public static bool IsSecurityFile(WorkstationFolderEntity folder, string fileName)
        {
            // Length is checked first so that a file for another workstation, with an identifier
            // of a different length, is cheaply rejected; then the whole name, identifier
            // included, is compared.
            var expectedLength = _prefixAndSuffixLength + folder.PublicIdentifier.Length;
            if(fileName.Length != expectedLength)
            {
                return false;
            }

            return fileName == _fileNamePrefix + folder.PublicIdentifier + _fileNameSuffix;
        }
    }
}
