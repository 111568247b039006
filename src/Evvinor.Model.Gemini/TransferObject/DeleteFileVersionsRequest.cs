using System.Collections.Generic;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Pedido para remoção de versões de arquivos.
    /// </summary>
    public class DeleteFileVersionsRequest {

        /// <summary>
        /// Identificador único da estação.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Versões a serem removidas.
        /// </summary>
        public List<long> Versions { get; set; }

    }

}
