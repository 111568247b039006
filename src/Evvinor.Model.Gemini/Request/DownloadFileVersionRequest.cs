using Evvinor.Utility.Request;

namespace Evvinor.Model.Gemini.Request {
    /// <summary>
    /// Pedido para download de arquivo.
    /// </summary>
    public class DownloadFileVersionRequest : SimpleRequest {

        /// <summary>
        /// Identificador único da versão de arquivo.
        /// </summary>
        public long RecordID { get; set; }

    }
}
