using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Entidade de estação de trabalho.
    /// </summary>
    [Table("Workstation")]
    public sealed class WorkstationEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único da estação de trabalho.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador do usuário.
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        /// Identificador único do grupo de estação.
        /// </summary>
        public long? WorkstationGroupID { get; set; }

        /// <summary>
        /// Identificador único da política de backup de arquivos.
        /// </summary>
        public long? FileBackupPolicyID { get; set; }

        /// <summary>
        /// Identificador único da política de retenção de arquivos.
        /// </summary>
        public long? FileRetentionPolicyID { get; set; }

        /// <summary>
        /// Nome da máquina no momento da associação.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Identificador único da máquina no momento da associação.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Nome do usuário local no momento da associação.
        /// </summary>
        public string LocalUserName { get; set; }

        /// <summary>
        /// Intervalo de upload máximo.
        /// Após o período, a sincronização deverá começar assim que a estação abrir.
        /// </summary>
        public TimeSpan? MaximumUploadInterval { get; set; }

        /// <summary>
        /// Versão da estação de trabalho.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Diz se as configurações do servidor foram invalidadas.
        /// É utilizado para dizer se a estação precisa ser reconfigurada nos servidor.
        /// </summary>
        public bool ConfigurationInvalidated { get; set; }

        /// <summary>
        /// Diz se a estação está segura.
        /// Caso esteja alguma pasta marcada como insegura,
        /// automaticamente a propriedade será false.
        /// </summary>
        public bool Safe { get; set; }

        /// <summary>
        /// Diz se a estação está habilitada.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Data e hora da criação do registro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
