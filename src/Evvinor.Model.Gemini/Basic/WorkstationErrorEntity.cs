using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Erros da estação de trabalho.
    /// </summary>
    [Table("WorkstationError")]
    public sealed class WorkstationErrorEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único do registro.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único de estação.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Mensagem.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Detalhes que podem ajudar nas correções.
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// Data e hora da criação do registro de erro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
