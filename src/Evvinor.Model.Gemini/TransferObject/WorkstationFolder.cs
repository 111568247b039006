using System.Collections.Generic;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Representação de pasta na estação de trabalho.
    /// </summary>
    public class WorkstationFolder {

        /// <summary>
        /// Caminho da pasta.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Subpastas em relação ao nível do elemento atual.
        /// </summary>
        public IList<WorkstationFolder> Childen { get; set; }

    }

}
