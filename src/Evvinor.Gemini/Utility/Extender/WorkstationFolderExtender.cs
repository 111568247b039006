using System.Collections.Generic;
using Delimon.Win32.IO;
using Evvinor.Model.Gemini.TransferObject;

namespace Evvinor.Gemini.Utility.Extender
{
    /// <summary>
    /// Extender para realizar as operações utilizando a classe WorkstationFolder
    /// </summary>
    public static class WorkstationFolderExtender
    {
        /// <summary>
        /// Percorrer através de um laço todos os diretórios existentes na instância que recebeu o método, vinculando o mesmo no parâmetro Children
        /// </summary>
        /// <param name="folder">Instância que recebeu o método contendo pelo o menos a propriedade Path de acordo com o esperado, podendo estar completa também</param>
        public static bool Traverse(this WorkstationFolder folder)
        {
            try
            {
                // A missing path returns false, so the parent leaves this folder out of its
                // children.
                if (!Directory.Exists(folder.Path))
                {
                    return false;
                }

                var subDirectories = new DirectoryInfo(folder.Path).GetSafeDirectories();

                // A folder with no subfolders is valid but keeps Childen unset rather than an
                // empty list.
                if (subDirectories.IsNullOrEmpty())
                {
                    return true;
                }

                // Childen is replaced with a new list, dropping any children the instance already
                // had; capacity is only an upper bound because failing subfolders are skipped.
                folder.Childen = new List<WorkstationFolder>(subDirectories.Length);

                foreach (var subDirectory in subDirectories)
                {
                    var subFolder = new WorkstationFolder { Path = subDirectory };

                    if (Traverse(subFolder))
                    {
                        folder.Childen.Add(subFolder);
                    }
                }
            }
            catch
            {
                // Any error, such as access denied, drops the whole folder as if it did not exist,
                // instead of stopping the scan of its siblings.
                return false;
            }

            return true;
        }
    }
}
