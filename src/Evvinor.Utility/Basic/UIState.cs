namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Estado de interface de usuário.
    /// </summary>
    public sealed class UIState
    {
        /// <summary>
        /// Nome do estado.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Valor estado.
        /// </summary>
        public string Value { get; set; }
    }
}
