namespace Evvinor.Model.Gemini.Utility {

    /// <summary>
    /// Configurações de fila.
    /// </summary>
    public sealed class GeminiQueueConfig {

        /// <summary>
        /// URL para envio de mensagens de exclusão de arquivos.
        /// </summary>
        public string DeleteFilesUrl { get; set; }

        /// <summary>
        /// URL para envio de mensagens de exclusão de pastas.
        /// </summary>
        public string DeleteFoldersUrl { get; set; }

    }

}
