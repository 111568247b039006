namespace Evvinor.Model.Gemini.Utility {

    /// <summary>
    /// Configurações do Gemini.
    /// </summary>
    public sealed class GeminiConfig {

        /// <summary>
        /// Configurações para fila.
        /// </summary>
        public GeminiQueueConfig Queue { get; set; }

    }

}
