using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Entidade de performance de upload (MB/s) de uma workstation específica.
    /// </summary>
    [Table("WorkstationUploadPerformance")]
    public sealed class WorkstationUploadPerformanceEntity : Entity.Basic.Entity {

        /// <summary>
        /// Id único do registro.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Id da workstation.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Valor da performance de upload.
        /// </summary>
        public decimal Value { get; set; }

        /// <summary>
        /// Data e hora da criação do registro
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
