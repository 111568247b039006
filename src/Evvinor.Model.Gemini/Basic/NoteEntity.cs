using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Notas de acompanhamento do gerenciamento de arquivos.
    /// </summary>
    [Table("Note")]
    public sealed class NoteEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único da nota.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único da estação, caso a nota seja gerada a partir da mesma.
        /// </summary>
        public long? WorkstationID { get; set; }

        /// <summary>
        /// Conteúdo da nota.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Data e hora da criação da nota.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
