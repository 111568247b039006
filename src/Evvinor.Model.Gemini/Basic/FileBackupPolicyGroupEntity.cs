using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;
using Evvinor.Model.Enum;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Entidade de relação entre políticas de backup de arquivos e grupos de arquivos.
    /// </summary>
    [Table("Relation_FileBackupPolicyGroup")]
    public sealed class FileBackupPolicyGroupEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único do registro.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único da política.
        /// </summary>
        public long FileBackupPolicyID { get; set; }

        /// <summary>
        /// Identificador único do grupo de arquivos.
        /// </summary>
        public long FileTypeGroupID { get; set; }

        /// <summary>
        /// Permissão para o grupo.
        /// </summary>
        public PermissionType Permission { get; set; }

        /// <summary>
        /// Data e hora de criação do registro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
