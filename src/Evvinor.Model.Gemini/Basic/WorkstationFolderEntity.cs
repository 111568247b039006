using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Entidade de pasta de estação.
    /// </summary>
    [Table("WorkstationFolder")]
    public sealed class WorkstationFolderEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único da pasta.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único da estação.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Identificador único da pasta mãe, caso não seja a raiz.
        /// </summary>
        public long? WorkstationFolderID_Mother { get; set; }

        /// <summary>
        /// Identificador único da política de retenção de arquivos.
        /// </summary>
        public long? FileRetentionPolicyID { get; set; }

        /// <summary>
        /// Caminho da pasta.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Descrição da pasta.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Caminho da pasta no servidor.
        /// Uma vez criado, não poderá ser alterado.
        /// </summary>
        public string ServerFolder { get; set; }

        /// <summary>
        /// Identificador público da pasta no S3.
        /// Utilizado para transferências públicas de pasta.
        /// </summary>
        public string PublicIdentifier { get; set; }

        /// <summary>
        /// Diz se a pasta está segura.
        /// Caso esteja false, a estação será marcada como insegura.
        /// Isso irá forçar a reindexação total das pastas que não forem seguras.
        /// </summary>
        public bool Safe { get; set; }

        /// <summary>
        /// Diz se a pasta está habilitada para sincronização.
        /// Caso esteja desabilitada, nenhum arquivo será transferido.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Data e hora da criação do registro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
