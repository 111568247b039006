using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Entidade de grupo de estação de trabalho.
    /// </summary>
    [Table("WorkstationGroup")]
    public sealed class WorkstationGroupEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único do grupo.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador da frequência de backup.
        /// </summary>
        public long? BackupFrequencyID { get; set; }

        /// <summary>
        /// Identificador único da política de armazenamento de arquivo.
        /// </summary>
        public long? FileBackupPolicyID { get; set; }

        /// <summary>
        /// Identificador único da política de retenção de arquivo.
        /// </summary>
        public long? FileRetentionPolicyID { get; set; }

        /// <summary>
        /// Nome do grupo.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Identificador do grupo.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Data e hora da criação do registro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
