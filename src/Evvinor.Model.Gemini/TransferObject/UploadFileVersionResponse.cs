using Amazon.S3.Model;
using System.Collections.Generic;
using System.Linq;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Resposta de envio de versão de arquivo.
    /// </summary>
    public class UploadFileVersionResponse {

        /// <summary>
        /// Identificador único da versão de arquivo.
        /// </summary>
        public long WorkstationFolderFileVersionID { get; set; }

        /// <summary>
        /// Chave do arquivo no S3.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Id de multipart upload do S3.
        /// </summary>
        public string AwsUploadID { get; set; }

        /// <summary>
        /// Lista com partes do arquivo que já foram transferidas para o S3.
        /// </summary>
        public List<PartDetail> PreUploadedParts { get; set; }

        /// <summary>
        /// Diz se o arquivo está sincronizado no servidor.
        /// Caso esteja sincronizado, quer dizer que não precisará mais ser transferido.
        /// </summary>
        public bool Synchronized { get; set; }

        /// <summary>
        /// Quantidade de partes de arquivo que já foram transferidas.
        /// </summary>
        /// <returns>Quantidade de partes de arquivo que já foram transferidas.</returns>
        public int PartsCount() => PreUploadedParts?.Count ?? 0;

        /// <summary>
        /// Posição atual no arquivo em bytes.
        /// </summary>
        /// <returns>Posição atual no arquivo em bytes.</returns>
        public long FilePosition() => (PreUploadedParts?.Sum(prt => prt.Size)) ?? 0;

    }

}
