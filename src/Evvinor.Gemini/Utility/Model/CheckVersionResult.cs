namespace Evvinor.Gemini.Utility.Model
{
    /// <summary>
    /// Resultado da verificação de versão
    /// </summary>
    public enum CheckVersionResult : byte
    {
        /// <summary>
        /// Versão atualizada
        /// </summary>
        Success = 0,

        /// <summary>
        /// Falha na execução
        /// </summary>
        Failed = 1,

        /// <summary>
        /// Versão desatualizada
        /// </summary>
        Outdated = 3
    }
}
