using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;
using Evvinor.Model.Gemini.Basic;

namespace Evvinor.Model.Gemini.Consolidation {

    /// <summary>
    /// Registro de uso do Gemini por dia.
    /// </summary>
    [Table("Usage")]
    public sealed class UsageEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único do registro.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Data e hora do registro.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Quantidade de estações no momento do registro.
        /// </summary>
        public int WorkstationCount { get; set; }

        /// <summary>
        /// Uso de bytes para o storage padrão.
        /// </summary>
        public decimal Standard { get; set; }

        /// <summary>
        /// >Uso de bytes para o storage IA.
        /// </summary>
        public decimal StandardInfrequentAccess { get; set; }

        /// <summary>
        /// >Uso de bytes para o storage Glacier.
        /// </summary>
        public decimal Glacier { get; set; }

        /// <summary>
        /// Uso de bytes para upload.
        /// </summary>
        public decimal DataTransferIn { get; set; }

        /// <summary>
        /// Uso de bytes para download.
        /// </summary>
        public decimal DataTransferOut { get; set; }

        /// <summary>
        /// Uso de bytes total do bucket.
        /// </summary>
        public decimal TotalStorage { get; set; }

        /// <summary>
        /// Data da criação do registro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
