using Evvinor.Model.Gemini.Basic;

namespace Evvinor.Gemini.Utility.Model
{
    /// <summary>
    /// Objeto para resposta da edição de dados do arquivo
    /// </summary>
    public sealed class WorkstationFolderFileEditResult
    {
        /// <summary>
        /// Objeto vinculado com a entidade
        /// </summary>
        public WorkstationFolderFileEntity Entity { get; set; }
    }
}
