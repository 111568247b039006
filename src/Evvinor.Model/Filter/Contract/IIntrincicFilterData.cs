using System.Collections.Generic;
using System.Linq;
using Evvinor.Model.Entity.Contract;

namespace Evvinor.Model.Filter.Contract
{
	/// <summary>
	/// Interface para intrincicFilterData
	/// </summary>
	/// <typeparam name="TEntity">Tipo da entidade</typeparam>
	/// <typeparam name="TFilter">Tipo do filtro</typeparam>
	public interface IIntrincicFilterData<out TEntity, out TFilter>
		where TEntity : IEntity
		where TFilter : ISortedAndRangedFilter
	{
		/// <summary>
		/// Filtro da requisição
		/// </summary>
		TFilter Filter { get; }

		/// <summary>
		/// Aplica o filtro e sort e range na query de origem
		/// </summary>
		/// <param name="query">Query de origem</param>
		/// <returns>Query após a execução do filtro e sort e range</returns>
		IEnumerable<TEntity> FilterAndSortAndRange(IQueryable<IEntity> query);
	}
}
