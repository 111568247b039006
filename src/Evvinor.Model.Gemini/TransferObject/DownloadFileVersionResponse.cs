namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Resposta contendo informações para download de arquivo.
    /// </summary>
    public class DownloadFileVersionResponse {

        /// <summary>
        /// URL a partir da qual o arquivo será obtido.
        /// </summary>
        public string URL { get; set; }

    }

}
