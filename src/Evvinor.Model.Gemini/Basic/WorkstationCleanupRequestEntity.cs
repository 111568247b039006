using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Entidade de solicitação de limpeza de estação de trabalho.
    /// </summary>
    [Table("WorkstationCleanupRequest")]
    public sealed class WorkstationCleanupRequestEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único do usuário que solicitou a limpeza.
        /// </summary>
        public long UserID_Requester { get; set; }

        /// <summary>
        /// Identificador único do usuário que aprovou a limpeza.
        /// </summary>
        public long? UserID_Approver { get; set; }

        /// <summary>
        /// Identificador único da estação.
        /// </summary>
        public string WorkstationIdentifier { get; set; }

        /// <summary>
        /// Nome da estação na época da criação do registro.
        /// </summary>
        public string WorkstationName { get; set; }

        /// <summary>
        /// Caminho da pasta a ser 'limpada'.
        /// </summary>
        public string FolderPath { get; set; }

        /// <summary>
        /// Data e hora da solicitação.
        /// </summary>
        public DateTime RequestDate { get; set; }

        /// <summary>
        /// Data e hora da aprovação da solicitação.
        /// </summary>
        public DateTime? ApprovalDate { get; set; }

        /// <summary>
        /// Data e hora da criação do registro.
        /// A propriedade 'ApprovalDate' deve ser utilizada para conclusão das operações de limpeza.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
