using System;
using Evvinor.Model.Enum;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Configuração para bloqueios de arquivos e extensões.
    /// </summary>
    public class FileAndExtensionsPermission {

        /// <summary>
        /// Extensões.
        /// </summary>
        public String Extensions { get; set; }

        /// <summary>
        /// Regex.
        /// </summary>
        public String Files { get; set; }

        /// <summary>
        /// Permissão.
        /// </summary>
        public PermissionType Permission { get; set; }

    }

}
