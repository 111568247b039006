using System.Collections.Generic;
using Evvinor.Model.Entity.Contract;
using Evvinor.Model.Filter.Utility;

namespace Evvinor.Model.Filter.Contract
{
	/// <summary>
	/// Define as propriedades para a ordenação e limite da quantidade de registros em uma consulta.
	/// </summary>
	public interface ISortedAndRangedFilter : IFilter, IObject
    {
        #region Properties

        /// <summary>
        /// Obtém ou define o fator de paginação, para que seja limitada a quantidade de registros retornados pela consulta. Se menor ou igual a zero, não será considerado.
        /// </summary>
        int RangeStart { get; set; }

		/// <summary>
		/// Page size used with Take, not an end index; zero or less disables the limit.
		/// </summary>
		int RangeEnd { get; set; }

		/// <summary>
		/// Obtém ou define a deficção da ordenação dos registros que devem ser retornados pela consulta.
		/// </summary>
		IList<SortDefinition> Sort { get; set; }

        #endregion Properties
    }
}
