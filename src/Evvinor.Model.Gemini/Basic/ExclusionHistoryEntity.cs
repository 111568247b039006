using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;
using Evvinor.Model.Gemini.Enum;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Histórico de exclusões de pastas e versões.
    /// </summary>
    [Table("ExclusionHistory")]
    public sealed class ExclusionHistoryEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Tipo da exclusão.
        /// </summary>
        public ExclusionHistoryComponentType ComponentType { get; set; }

        /// <summary>
        /// Caminho do componente.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Data e hora do componente.
        /// </summary>
        public DateTime ComponentTimestamp { get; set; }

        /// <summary>
        /// Data e hora da exclusão.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
