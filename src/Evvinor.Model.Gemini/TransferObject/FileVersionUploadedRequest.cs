using Amazon.S3.Model;
using System.Collections.Generic;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Pedido de informação de upload feito de uma versão de arquivo.
    /// </summary>
    public class FileVersionUploadedRequest {

        /// <summary>
        /// Identificador único de estação.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Identificador único de arquivo.
        /// </summary>
        public long FileID { get; set; }

        /// <summary>
        /// Identificador único de versão de arquivo.
        /// </summary>
        public long VersionID { get; set; }

        /// <summary>
        /// Lista com partes do arquivo que foram transferidas para o S3.
        /// </summary>
        public IList<PartETag> Parts { get; set; }

        /// <summary>
        /// Caminho do arquivo no servidor Gemini.
        /// </summary>
        public string ServerPath { get; set; }

        /// <summary>
        /// Extensão do arquivo no servidor Gemini. Caso não exista extensão, informa uma string vazia ou espaço.
        /// </summary>
        public string FileExtension { get; set; }


        /// <summary>
        /// Data e hora da última atualização do arquivo em UTC.
        /// </summary>
        public long LastWriteTimeUtc { get; set; }

    }

}
