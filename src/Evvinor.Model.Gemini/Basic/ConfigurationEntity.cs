using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Configurações de Gemini.
    /// </summary>
    [Table("Configuration")]
    public sealed class ConfigurationEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único da configuração.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        /// <summary>
        /// Diz se quando for registrar uma nova estação, a configuração de grupo é obrigatória.
        /// </summary>
        public bool GroupRequired { get; set; }

        /// <summary>
        /// >Storage máximo atribuído entre todas as estações.
        /// </summary>
        public Double? MaxStorage { get; set; }

        /// <summary>
        /// Chave de acesso ao S3.
        /// </summary>
        public string AccessKey { get; set; }

        /// <summary>
        /// Chave de acesso secreta ao S3.
        /// </summary>
        public string SecretAccessKey { get; set; }
        
        /// <summary>
        /// Data de criação do registro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
