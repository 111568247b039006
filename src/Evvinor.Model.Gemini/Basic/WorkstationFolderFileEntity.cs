using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Entidade de arquivos de pasta de estação.
    /// </summary>
    [Table("WorkstationFolderFile")]
    public sealed class WorkstationFolderFileEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único do arquivo.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único da pasta da estação.
        /// </summary>
        public long WorkstationFolderID { get; set; }

        /// <summary>
        /// Identificador único da frequencia de backup.
        /// </summary>
        public long? BackupFrequencyID { get; set; }

        /// <summary>
        /// Nome do arquivo.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Última vez que houve atualização no arquivo no caminho da estação.
        /// Data e hora em UTC.
        /// </summary>
        public long? LastWriteTimeUtc { get; set; }

        /// <summary>
        /// Diz se o arquivo está existente em sua definição de caminho local.
        /// Pode ser utilizado para marcar o arquivo como deletado localmente.
        /// </summary>
        public bool ExistsLocally { get; set; }

        /// <summary>
        /// Diz se o arquivo está habilitado para sincronização.
        /// Em caso negativo, o arquivo não será transferido para o S3.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Data e hora da criação do registro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
