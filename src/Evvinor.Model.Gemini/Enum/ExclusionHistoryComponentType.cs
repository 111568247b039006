namespace Evvinor.Model.Gemini.Enum {

    /// <summary>
    /// Tipo de componente de exclusão de pastas ou versões.
    /// </summary>
    public enum ExclusionHistoryComponentType {

        /// <summary>
        /// Pasta.
        /// </summary>
        Folder = 1,

        /// <summary>
        /// Versão de arquivo.
        /// </summary>
        Version

    }

}
