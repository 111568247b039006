using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Política de backup de arquivos.
    /// </summary>
    [Table("FileBackupPolicy")]
    public sealed class FileBackupPolicyEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Nome da política.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Data e hora da criação da política.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
