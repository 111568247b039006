/*
 * Thin static wrappers over System.IO that give the queue code one place for path, read, write,
 * move, delete, listing and directory calls. Text is read as UTF-8 and written as UTF-8. Only
 * TryDelete catches errors, and every other member passes the framework's exceptions to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Evvinor.Unidanfe
{
    /// <summary>
    /// Operações de arquivo da fila de DF-e, usadas pela biblioteca e pelo monitor do console
    /// </summary>
    internal static class DfeQueueFiles
    {
        public static string Combine(string folder, string fileName) => Path.Combine(folder, fileName);

        public static bool Exists(string path) => File.Exists(path);

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => new FileStream(path, mode, access, share);

        public static string ReadAllText(string path) => File.ReadAllText(path, Encoding.UTF8);

        /// <summary>
        /// new UTF8Encoding(false) writes no byte order mark, which File.WriteAllText would write
        /// if given Encoding.UTF8.
        /// </summary>
        public static void WriteAllText(string path, string content) => File.WriteAllText(path, content, new UTF8Encoding(false));

        public static void Move(string from, string to) => File.Move(from, to);

        public static void Delete(string path) => File.Delete(path);

        /// <summary>
        /// Apaga o arquivo se existir; nunca gera exceção.
        /// </summary>
        public static bool TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                // Returns true both when the file was deleted and when there was no file to
                // delete. It returns false only when Exists or Delete threw, for example on a
                // locked file or when access is denied.
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static IEnumerable<string> GetFiles(string folder, string pattern) => Directory.GetFiles(folder, pattern);

        public static DateTime GetCreationTimeUtc(string path) => File.GetCreationTimeUtc(path);

        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);
    }
}
