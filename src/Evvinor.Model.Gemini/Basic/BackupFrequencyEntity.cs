using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;
using Evvinor.Model.Gemini.Enum;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Frequência de backup de estação.
    /// </summary>
    [Table("BackupFrequency")]
    public sealed class BackupFrequencyEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Nome da frequência.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Tipo da frequência.
        /// </summary>
        public BackupFrequencyType Type { get; set; }

        /// <summary>
        /// Dia da semana em que a frequência será consolidada.
        /// Usado somente se o campo 'Type' for de tipo 'Weekly'.
        /// </summary>
        public DayOfWeek? DayOfWeek { get; set; }

        /// <summary>
        /// Dia do mês em que a frequência será consolidada.
        /// Usado somente se o campo 'Type' for de tipo 'Monthly'.
        /// </summary>
        public byte? Day { get; set; }

        /// <summary>
        /// Hora em que a frequência será consolidada.
        /// Usado somente se o campo 'Type' for de tipo Daily, Weekly ou Monthly.
        /// </summary>
        public byte? Hour { get; set; }

        /// <summary>
        /// Minutos em que a frequência será consolidada.
        /// Usado somente se o campo 'Type' for de tipo Daily, Weekly, Monthly ou Hourly.
        /// </summary>
        public byte? Minute { get; set; }
        
        /// <summary>
        /// Data e hora da criação da frequência.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
