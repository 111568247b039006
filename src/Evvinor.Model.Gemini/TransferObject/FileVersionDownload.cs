namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Versão de arquivo para download.
    /// </summary>
    public class FileVersionDownload {

        /// <summary>
        /// Identificador único de arquivo.
        /// </summary>
        public long VersionID { get; set; }

        /// <summary>
        /// Nome do arquivo.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Tamahnho do arquivo.
        /// </summary>
        public long Size { get; set; }

    }

}
