namespace Evvinor.Model.Filter.Utility
{
	/// <summary>
	/// Direção de uma ordenação.
	/// </summary>
	public enum SortDirection : byte
    {
        /// <summary>
        /// Crescente.
        /// </summary>
        Ascending = 1,

        /// <summary>
        /// Decrescente.
        /// </summary>
        Descending = 2,
    }
}
