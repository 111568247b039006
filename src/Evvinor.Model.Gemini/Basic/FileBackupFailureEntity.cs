using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Entidade de falha de backup de grupo de arquivos.
    /// </summary>
    [Table("FileBackupFailure")]
    public sealed class FileBackupFailureEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único de registro de falha.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único da estação.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Identificador único do usuário.
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        /// Caminho da pasta.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Data e hora da falha do grupo de arquivos.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
