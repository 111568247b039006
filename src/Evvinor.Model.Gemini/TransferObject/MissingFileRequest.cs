using System.Collections.Generic;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Entidade para marcar arquivos como ausentes.
    /// É usada quando um arquivo não é encontrado no S3 e o mesmo precisa ser corrigido no banco.
    /// </summary>
    public class MissingFileRequest {

        /// <summary>
        /// Identificadores únicos de arquivo.
        /// </summary>
        public List<long> IDs { get; set; }

    }

}
