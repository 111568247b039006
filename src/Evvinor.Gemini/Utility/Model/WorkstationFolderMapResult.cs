using System.Collections.Generic;
using Evvinor.Model.Gemini.Basic;

namespace Evvinor.Gemini.Utility.Model
{
    /// <summary>
    /// Objeto para resposta do mapeamento de pastas da estação
    /// </summary>
    public sealed class WorkstationFolderMapResult
    {
        /// <summary>
        /// Dados de lote mapeado através da requisição na API
        /// </summary>
        public IList<WorkstationFolderEntity> Folders { get; set; }
    }
}
