namespace Evvinor.Gemini.Utility.Model
{
    /// <summary>
    /// Objeto para representar o arquivo em memória
    /// </summary>
    internal class FileData
    {
        /// <summary>
        /// Identificador único do arquivo
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Nome do arquivo com a extensão, sem o caminho completo
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Indica se o arquivo está habilitado para transferência
        /// </summary>
        public bool Enabled { get; set; }
    }
}
