using System.IO;

namespace Evvinor.Unidanfe.Utility
{
    /// <summary>
    /// Diretório de trabalho da biblioteca e carga dos assemblies embutidos
    /// </summary>
    internal static class EmbeddedAssembly
    {
        /// <summary>
        /// Diretório onde estão a DLL e o Evvinor.Unidanfe.Console.exe; ConfigureService o troca.
        /// </summary>
        public static string CurrentDirectory { get; set; } = Path.GetDirectoryName(typeof(EmbeddedAssembly).Assembly.Location);

        /// <summary>
        /// Esta build não embute assemblies: as dependências ficam ao lado da DLL, onde o
        /// AssemblyResolver as encontra.
        /// </summary>
        public static void Load()
        {
        }
    }
}
