using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Execução de políticas de retensão de arquivos.
    /// </summary>
    [Table("FileRetentionPolicyExecution")]
    public sealed class FileRetentionPolicyExecutionEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único da estação de trabalho.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Quantidade de arquivos removidos.
        /// </summary>
        public int DeletedFiles { get; set; }

        /// <summary>
        /// Quantidade de versões removidas.
        /// </summary>
        public int DeletedVersions { get; set; }

        /// <summary>
        /// Data e hora do registro de execução.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
