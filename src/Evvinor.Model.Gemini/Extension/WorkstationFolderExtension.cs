using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Extension {

    /// <summary>
    /// Configuração de extensão de pasta.
    /// </summary>
    [Table("Extension_WorkstationFolder")]
    public sealed class WorkstationFolderExtension : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único da pasta.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        /// <summary>
        /// Pasta raiz da estação baseada nela mesmo.
        /// </summary>
        public Int64 WorkstationFolderID_RootMother { get; set; }

        /// <summary>
        /// Data e hora da alteração da pasta.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
