using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Relação entre estação e frequência de backup.
    /// </summary>
    [Table("WorkstationBackupFrequency")]
    public sealed class WorkstationBackupFrequencyEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único do registro.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único da estação.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Identificador único da frequência de backup.
        /// </summary>
        public long BackupFrequencyID { get; set; }

        /// <summary>
        /// Data e hora da criação do registro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
