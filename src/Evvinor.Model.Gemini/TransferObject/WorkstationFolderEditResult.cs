using Evvinor.Model.Gemini.Basic;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Resposta com informações da pasta alterada.
    /// </summary>
    public sealed class WorkstationFolderEditResult {

        /// <summary>
        /// Informações da pasta no banco de dados após a alteração.
        /// </summary>
        public WorkstationFolderEntity Entity { get; set; }

    }

}
