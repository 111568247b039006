// Substituto do Delimon.Win32.IO (E/S de caminhos longos, pacote não servido): só os tipos e membros
// que o Gemini (006) chama, repassados ao System.IO.
using System;
using System.IO;
using System.Linq;

namespace Delimon.Win32.IO
{
    /// <summary>
    /// Atributos de arquivo, com os mesmos valores do System.IO (os bits não nomeados passam inalterados)
    /// </summary>
    [Flags]
    public enum FileAttributes
    {
        /// <summary>
        /// Oculto
        /// </summary>
        Hidden = (int)System.IO.FileAttributes.Hidden
    }

    /// <summary>
    /// Operações de caminho
    /// </summary>
    public static class Path
    {
        public static string Combine(string path1, string path2) => System.IO.Path.Combine(path1, path2);

        public static string GetExtension(string path) => System.IO.Path.GetExtension(path);

        public static string GetFileNameWithoutExtension(string path) => System.IO.Path.GetFileNameWithoutExtension(path);
    }

    /// <summary>
    /// Operações de arquivo
    /// </summary>
    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);

        public static string ReadAllText(string path) => System.IO.File.ReadAllText(path);

        public static void WriteAllText(string path, string contents) => System.IO.File.WriteAllText(path, contents);
    }

    /// <summary>
    /// Operações de diretório
    /// </summary>
    public static class Directory
    {
        public static bool Exists(string path) => System.IO.Directory.Exists(path);
    }

    /// <summary>
    /// Informações de um arquivo
    /// </summary>
    public class FileInfo
    {
        private readonly System.IO.FileInfo _info;

        public FileInfo(string fileName) : this(new System.IO.FileInfo(fileName)) { }

        internal FileInfo(System.IO.FileInfo info) => _info = info;

        public string Name => _info.Name;

        public string FullName => _info.FullName;

        public string DirectoryName => _info.DirectoryName;

        public long Length => _info.Length;

        public DateTime LastWriteTimeUtc => _info.LastWriteTimeUtc;

        public FileAttributes Attributes
        {
            get => (FileAttributes)_info.Attributes;
            set => _info.Attributes = (System.IO.FileAttributes)value;
        }

        public void Refresh() => _info.Refresh();

        public FileStream OpenRead() => _info.OpenRead();
    }

    /// <summary>
    /// Informações de um diretório
    /// </summary>
    public class DirectoryInfo
    {
        private readonly System.IO.DirectoryInfo _info;

        public DirectoryInfo(string path) : this(new System.IO.DirectoryInfo(path)) { }

        private DirectoryInfo(System.IO.DirectoryInfo info) => _info = info;

        public string Name => _info.Name;

        public string FullName => _info.FullName;

        public DirectoryInfo[] GetDirectories() => _info.GetDirectories().Select(dir => new DirectoryInfo(dir)).ToArray();

        public FileInfo[] GetFiles() => _info.GetFiles().Select(file => new FileInfo(file)).ToArray();
    }
}
