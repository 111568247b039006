using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Evvinor.Model.Entity.Contract;
using Evvinor.Utility.Contract;
using Evvinor.Model.Filter.Contract;
using Evvinor.Utility.Basic;

namespace Evvinor.Model.Filter.Utility
{
    /// <summary>
    /// Armazena a entidade é o filtro de uma intrincic query
    /// </summary>
    /// <typeparam name="TEntity">Tipo da entidade</typeparam>
    /// <typeparam name="TFilter">Tipo do filtro</typeparam>
    public sealed class IntrincicFilterData<TEntity, TFilter> : IIntrincicFilterData<TEntity, TFilter> where TEntity : class, IEntity, new()
		where TFilter : class, ISortedAndRangedFilter, new()
    {
        #region Private-Fields

        /// <summary>
        /// Entidade
        /// </summary>
        private readonly TEntity _entity;

        /// <summary>
        /// Dicionário de valores e propriedade vindos no corpo da requisição HTTP
        /// </summary>
        private readonly Dictionary<string, object> _dicValuesByProperty;

        /// <summary>
        /// Mapeador de propriedades de entidades
        /// </summary>
        private readonly IObjectContractResolver _entityContractResolver;

        #endregion Private-Fields

        #region Properties

        /// <summary>
        /// May be null; FilterAndSortAndRange then skips sorting and paging entirely.
        /// </summary>
        public TFilter Filter { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="entity">Entidade da qual contém as propriedades fornecidas no body da requisição</param>
        /// <param name="filter">Filtro secundário da requisição</param>
        /// <param name="dicValues">Dicionário de valores da propriedades fornecidas no body da requisição</param>
        /// <param name="entityContractResolver">Mapeador das propriedades da entidade</param>
        public IntrincicFilterData(TEntity entity, TFilter filter, Dictionary<string, object> dicValues, IObjectContractResolver entityContractResolver)
		{
			this._entity = entity;
			this._dicValuesByProperty = dicValues;
			this._entityContractResolver = entityContractResolver;
			this.Filter = filter;
		}

		#endregion Constructors

		#region Public-Methods

		/// <summary>
		/// Interface implementation of FilterAndSortAndRange
		/// </summary>
		/// <param name="query">Query de origem</param>
		/// <returns>Query após a execução do filtro e sort e range</returns>
		IEnumerable<TEntity> IIntrincicFilterData<TEntity, TFilter>.FilterAndSortAndRange(IQueryable<IEntity> query) => this.FilterAndSortAndRange(query as IQueryable<TEntity>);



        #endregion Public-Methods

        #region Private-Methods

        /// <summary>
        /// Strings match by substring through Contains; every other type needs exact equality.
        /// </summary>
        private Expression<Func<TEntity, bool>> GetWhereClause(ParameterExpression whereClauseParameter, MemberExpression memberExpression, object value, ConstantExpression constantValue)
		{
			Expression<Func<TEntity, bool>> retVal;
			if (value is string)
			{
				retVal = Expression.Lambda(
							Expression.Call(
								memberExpression,
								StringRelectionHelper.ContainsMethodInfo.Value,
								constantValue)
						, whereClauseParameter) as Expression<Func<TEntity, bool>>;
			}
			else
			{
				retVal = Expression.Lambda(
							Expression.Equal(
								memberExpression,
							constantValue)
						, whereClauseParameter) as Expression<Func<TEntity, bool>>;
			}

			return retVal;
		}

		/// <summary>
		/// Filtra as entidades com base no filtro.
		/// </summary>
		/// <param name="query"><see cref="IQueryable{T}"/> que será filtrada</param>
		/// <returns><see cref="IQueryable{T}"/> com os dados filtrados</returns>
		private IQueryable<TEntity> FilterEntities(IQueryable<TEntity> query)
		{
			// No body values means no Where clauses, so the query passes through unchanged.
			if (this._dicValuesByProperty.IsNullOrEmpty())
			{
				return query;
			}

			// One parameter is shared by every clause so each Where lambda binds to the same
			// entity.
			ParameterExpression whereClauseParameter = Expression.Parameter(typeof(TEntity), "e");

			// Each accepted key adds its own Where, so conditions combine with AND, e.g. Name "ab"
			// and ID 5 keep rows with both.
			foreach (KeyValuePair<string, object> kv in this._dicValuesByProperty)
			{
				// Keys are the JSON names from the request, resolved to the entity's real property
				// through the contract resolver.
				JsonProperty jsonProperty = this._entityContractResolver.GetProperty(kv.Key);

				// Only values the binder accepts become clauses; other keys are ignored without
				// error.
				if (ValueBinder.SetValue(this._entity, jsonProperty, kv.Value))
				{
					MemberExpression memberExpression = Expression.Property(whereClauseParameter, jsonProperty.UnderlyingName);
					// The value is read back from the entity after binding so the constant has the
					// property's converted type rather than the raw JSON type.
					object value = jsonProperty.ValueProvider.GetValue(this._entity);
					// The constant is typed as the property so Equal does not fail when the
					// property is nullable.
					ConstantExpression constantValue = Expression.Constant(value, jsonProperty.PropertyType);
					Expression<Func<TEntity, bool>> whereClause = GetWhereClause(whereClauseParameter, memberExpression, value, constantValue);

					query = query.Where(whereClause);
				}
			}

			return query;
		}

		/// <summary>
		/// Filtering runs before sort and range, so paging counts only matching rows.
		/// </summary>
		public List<TEntity> FilterAndSortAndRange(IQueryable<TEntity> queryable)
		{
			queryable = this.FilterEntities(queryable);

			if (this.Filter is not null)
			{
				return queryable.OrderAndRange(this.Filter);
			}

			// Without a filter the whole filtered result is materialized, unsorted and unpaged.
			return queryable.ToList();
		}

		#endregion Private-Methods
	}
}
