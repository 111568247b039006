using Evvinor.Model.Gemini.Basic;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Entidade de pedido para alteração de pasta.
    /// </summary>
    public sealed class WorkstationFolderEditRequest {

        /// <summary>
        /// Pasta.
        /// </summary>
        public WorkstationFolderEntity Folder { get; set; }

        /// <summary>
        /// Diz se as alterações devem ser propagadas para as subpastas.
        /// </summary>
        public bool Propagate { get; set; }

    }

}
