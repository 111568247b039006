using System.Collections.Generic;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Pedido para remoção de arquivos.
    /// </summary>
    public class DeleteFilesRequest {

        /// <summary>
        /// Identificador único da estação.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Arquivos a serem removidos.
        /// </summary>
        public List<long> Files { get; set; }

    }

}
