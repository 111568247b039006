using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using Evvinor.Model;
using Evvinor.Model.Entity.Contract;
using Evvinor.Model.Filter.Contract;
using Evvinor.Model.Filter.Utility;

namespace System.Linq
{
	/// <summary>
	/// Classe de extensões para adicionar a ordenação com base em uma entidade.
	/// </summary>
    public static class QueryExtensions
	{
		#region Public-methods

		/// <summary>Ordena a consulta com o filtro fornecido.</summary>
		/// <typeparam name="TEntity">O tipo de entidade.</typeparam>
		/// <param name="query">A consulta associada a essa operação.</param>
		/// <param name="filter">O filtro.</param>
		/// <returns>A consulta ordenada.</returns>
		public static IQueryable<TEntity> Order<TEntity>(this IQueryable<TEntity> query, ISortedAndRangedFilter filter) where TEntity : class, IEntity, new()
		{
			// Builds the sort chain by reflection so property names can come from the request as
			// strings rather than compiled lambdas.
			Type entityType = typeof(TEntity);
			ParameterExpression parameter = Expression.Parameter(entityType, string.Empty);

			int currentSortDefinition = 0;
			// GetSortDefintions never returns null; it hands back the filter's own list, so adding
			// the ID entry below also changes the caller's Sort list.
			var sortDefinitions = filter.GetSortDefintions();

			/* Adiciona um critério de ordenação por ID caso nenhum seja especificado. */
			if (!sortDefinitions.Any(sortDefinition => sortDefinition.Property == "ID"))
			{
				// The ID fallback makes every ordering end in a stable key, so paging with Skip
				// and Take gives repeatable pages; a filter that already sorts by ID keeps its
				// direction.
				sortDefinitions.Add(new()
				{
					Property = "ID",
					Direction = SortDirection.Ascending
				});
			}

			// Each valid entry adds one ordering in list order, so earlier entries take priority,
			// e.g. Name then ID sorts by Name and breaks ties by ID.
			foreach (var sortDef in sortDefinitions)
			{
				// Obtém a propriedade definida na classe.
				var propInEntity = sortDef.Property == null ? null : entityType.GetProperty(sortDef.Property);

				// ! Caso seja NotMapped (não seja uma coluna) ou a propriedade seja inválida, a ordenação por ela é ignorada.
				if (propInEntity == null
					|| propInEntity.GetCustomAttributes(typeof(NotMappedAttribute), true).Any())
					continue;

				// Property lookup by name is case-sensitive and public-only, so "id" or a
				// misspelled name is skipped.
				var exprProp = Expression.MakeMemberAccess(parameter, propInEntity);

				// O primeiro método de ordenação por ser OrderBy ou OrderByDescending. Os demais efetuam refinamentos de ordenação.
				string method = string.Empty;

				// The counter only advances for properties that pass the check, so the first valid
				// one always starts with OrderBy even if earlier entries were skipped.
				if (currentSortDefinition++ == 0)
				{
					// Any Direction value other than Ascending, including zero from an unset
					// field, sorts descending.
					method = sortDef.Direction == SortDirection.Ascending
					? "OrderBy"
					: "OrderByDescending";
				}
				else
				{
					method = sortDef.Direction == SortDirection.Ascending
					? "ThenBy"
					: "ThenByDescending";
				}

				// Atualiza a consulta com o LambdaExpression da ordenação.
				var keySelector = Expression.Lambda(exprProp, parameter);
				// The generic arguments must match the entity and the property type exactly, or
				// the Queryable method cannot be resolved.
				var order = Expression.Call(
					typeof(Queryable), method, [entityType, propInEntity.PropertyType], query.Expression, Expression.Quote(keySelector));
				query = query.Provider.CreateQuery<TEntity>(order);
			}

			return query;
		}

		/// <summary>
		/// Method that takes an IQueryable and a ISortedAndRangedFilter and produces a sorted and ranged list based on the filter.
		/// </summary>
		/// <typeparam name="TEntity">Tipo data entity</typeparam>
		/// <param name="query">The query.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>The sorted and ranged list.</returns>
		public static List<TEntity> OrderAndRange<TEntity>(this IQueryable<TEntity> query, ISortedAndRangedFilter filter) where TEntity : class, IEntity, new()
		{
			// Ordering must come before Range; Skip and Take on an unordered query give no defined
			// page.
			query = query.Order(filter);
			return query.Range(filter).ToList();
		}

		/// <summary>
		/// Method that takes an IQueryable and a ISortedAndRangeFilter and produces a filterd IQueryable based on the filter
		/// </summary>
		/// <typeparam name="TEntidade">Tipo data entity</typeparam>
		/// <param name="query">The query.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>The filtered query.</returns>
		public static IQueryable<TEntidade> Range<TEntidade>(this IQueryable<TEntidade> query, ISortedAndRangedFilter filter) where TEntidade : class, IEntity, new()
		{
			// RangeStart is a count of rows to skip, e.g. RangeStart 20 and RangeEnd 10 return
			// rows 21 to 30.
			if (filter.RangeStart > 0)
			{
				query = query.Skip(filter.RangeStart);
			}

			// RangeEnd is a page size passed to Take, not an end index; zero or less returns all
			// remaining rows.
			if (filter.RangeEnd > 0)
			{
				query = query.Take(filter.RangeEnd);
			}

			return query;
		}

		#endregion Public-methods
	}
}
