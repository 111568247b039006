using System;
using System.Collections.Generic;
using System.Linq;
using Delimon.Win32.IO;

namespace Evvinor.Gemini.Utility.Extender
{
    /// <summary>
    /// Objeto para adicionar funcionalidades a biblioteca Deminon.Win32.IO.FileInfo
    /// </summary>
    public static class DelimonFileInfoExtender
    {
        #region Read-Only fields

        /// <summary>
        /// One shared read-only empty list is returned on failure, so callers never get null but
        /// must not try to add to the result.
        /// </summary>
        private static readonly ICollection<FileInfo> _empty = new List<FileInfo>().AsReadOnly();

        #endregion Read-Only fields

        /// <summary>Gets the last modified files.</summary>
        /// <param name="directoryInfo">Informações do diretório do arquivo.</param>
        /// <param name="errorAction">Ação a ser realizada quando gerar algum erro na obsevação de diretório.</param>
        /// <returns>Lista ordenada de artefatos encontratos.</returns>
        public static ICollection<FileInfo> GetLastModifiedFiles(this DirectoryInfo directoryInfo, Action<string, string> errorAction)
        {
            // Any I/O error, such as access denied or a vanished folder, is reported through
            // errorAction and turned into an empty result instead of being thrown; a null
            // errorAction would throw from inside the catch.
            try
            {
                // Newest first by UTC write time, so clock or time zone changes on the workstation
                // do not reorder files.
                return directoryInfo.GetFiles().OrderByDescending(ent => ent.LastWriteTimeUtc).ToList();
            }
            catch (Exception ex)
            {
                errorAction(ex.Message, ex.ToString());
                return _empty;
            }
        }
    }
}
