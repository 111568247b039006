using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Política de retenção de arquivo.
    /// </summary>
    [Table("FileRetentionPolicy")]
    public sealed class FileRetentionPolicyEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Nome da política de retenção.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Mínimo de versões mantidas.
        /// Caso a soma dessa propriedade e do campo 'MaximumNumberOfDays' resulte em nulo,
        /// é considerado que o armazenamento das versões deve ser indefinido.
        /// </summary>
        public int MinimumNumberOfVersions { get; set; }

        /// <summary>
        /// Quantidade máxima de dias em que a versão sera mantida em retensão.
        /// Caso a soma dessa propriedade e do campo 'MinimumNumberOfVersions' resulte em nulo,
        /// é considerado que o armazenamento das versões deve ser indefinido.
        /// </summary>
        public int? MaximumNumberOfDays { get; set; }

        /// <summary>
        /// Data e hora da criação da política de retenção.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
