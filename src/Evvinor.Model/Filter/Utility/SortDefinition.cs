namespace Evvinor.Model.Filter.Utility
{
    /// <summary>
    /// Representa uma definição de ordenação.
    /// </summary>
    public sealed class SortDefinition
    {
        #region Public-Properties

        /// <summary>
        /// Obtém ou definifne a propriedade da entidade pela qual a consulta será ordenada.
        /// </summary>
        public string Property { get; set; }

        /// <summary>
        /// Obtém ou define a direção da ordenação.
        /// </summary>
        public SortDirection Direction { get; set; }

        #endregion Public-Properties
    }
}
