using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Grupo de tipos de arquivo.
    /// </summary>
    [Table("FileTypeGroup")]
    public sealed class FileTypeGroupEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Nome do grupo.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Extensões de arquivo que pertencem a este grupo.
        /// Serão separadas por ponto e vírgula.
        /// </summary>
        public string Extensions { get; set; }

        /// <summary>
        /// Nomes de arquivo que pertencem ao grupo.
        /// Serão separadas por ponto e vírgula.
        /// </summary>
        public string Files { get; set; }

        /// <summary>
        /// Data e hora da criação do grupo.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
