namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Entidade para upload de versões de arquivo.
    /// </summary>
    public class UploadFileVersionRequest {

        /// <summary>
        /// Identificador único do arquivo na pasta da estação.
        /// </summary>
        public long WorkstationFolderFileID { get; set; }

        /// <summary>
        /// Caminho do arquivo no servidor Gemini
        /// </summary>
        public string ServerPath { get; set; }

        /// <summary>
        /// Identificador do arquivo no Gemini Client.
        /// Opcional.
        /// Caso utilizado, será implacado na versão em caso de armazenamento frio.
        /// </summary>
        public long? Identifier { get; set; }

        /// <summary>
        /// Tamanho do arquivo.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Extensão do arquivo no servidor Gemini. Caso não exista extensão, informa uma string vazia ou espaço.
        /// </summary>
        public string FileExtension { get; set; }

    }

}
