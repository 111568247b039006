using Evvinor.Model.Gemini.Basic;

namespace Evvinor.Model.Gemini.TransferObject {
    /// <summary>
    /// Entidade de pedido para ataulização de caminho de mapeamento de pasta.
    /// </summary>
    public sealed class WorkstationFolderMappingUpdateRequest : WorkstationFolder {

        /// <summary>
        /// Identificador único da estação.
        /// </summary>
        public long ID { get; set; }

    }

}
