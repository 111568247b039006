using Evvinor.Model.Gemini.Basic;
using System.Collections.Generic;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Informações transientes de estação.
    /// Que podem mudar a qualquer momento.
    /// </summary>
    public class WorkstationTransientDetails {


        /// <summary>
        /// Lista de frequências de backup da estação de trabalho.
        /// </summary>
        public IList<BackupFrequencyEntity> Frequencies { get; set; }
   
        /// <summary>
        /// Lista de arquivos e extensões permitidos ou bloqueados.
        /// </summary>
        public List<FileAndExtensionsPermission> FilesAndExtensionsPermission { get; set; }
        
    }

}
