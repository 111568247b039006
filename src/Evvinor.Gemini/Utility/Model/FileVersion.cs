using System;

namespace Evvinor.Gemini.Utility.Model
{
    /// <summary>
    /// Objeto para representar a versão do arquivo em memória
    /// </summary>
    internal class FileVersion
    {
        /// <summary>
        /// Identificador único do arquivo na pasta/estação
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Data em que o arquivo foi atualizado no diretório
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Tamanho do arquivo
        /// </summary>
        public long Size { get; set; }
    }
}
