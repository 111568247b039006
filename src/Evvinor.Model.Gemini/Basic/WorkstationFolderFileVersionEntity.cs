using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Evvinor.Model.Entity.Basic;

namespace Evvinor.Model.Gemini.Basic {

    /// <summary>
    /// Entidade de versão de arquivo de pasta de estação na AWS.
    /// </summary>
    [Table("WorkstationFolderFileVersion")]
    public sealed class WorkstationFolderFileVersionEntity : Entity.Basic.Entity {

        /// <summary>
        /// Identificador único da versão do arquivo.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Identificador único do arquivo da estação.
        /// </summary>
        public long WorkstationFolderFileID { get; set; }

        /// <summary>
        /// Id do upload multipart do S3.
        /// </summary>
        public string AwsUploadID { get; set; }

        /// <summary>
        /// Identificador da versão do arquivo no Gemini Client.
        /// </summary>
        public long? Identifier { get; set; }

        /// <summary>
        /// Tamanho do arquivo armazenado.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Diz se a versão do arquivo foi sincronizado com sucesso.
        /// Caso tenha ocorrido erros, como o arquivo não encontrado,
        /// uma nova versão será criada para aquele arquivo.
        /// </summary>
        public bool Synchronized { get; set; }

        /// <summary>
        /// Data e hora da criação do registro.
        /// </summary>
        public DateTime Timestamp { get; set; }

    }

}
