using System.Collections.Generic;

namespace Evvinor.Model.Gemini.TransferObject {
    /// <summary>
    /// Pedido para troca de segurança.
    /// </summary>
    public class ToggleWorkstationSecurityRequest {

        /// <summary>
        /// Identificador único da estação.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Identificador único das pastas inseguras.
        /// </summary>
        public IList<long> UnsafeFolderIds { get; set; }

    }

}
