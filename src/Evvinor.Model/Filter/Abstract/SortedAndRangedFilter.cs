using System.Collections.Generic;
using Evvinor.Model.Entity.Contract;
using Evvinor.Model.Filter.Contract;
using Evvinor.Model.Filter.Utility;

namespace Evvinor.Model.Filter.Abstract
{
	/// <summary>
	/// Provê as definições de ordenação e limite da consulta.
	/// </summary>
	public class SortedAndRangedFilter : IObject, ISortedAndRangedFilter
	{
		#region Public-Properties

		/// <summary>
		/// Obtém ou define o fator de paginação, para que seja limitada a quantidade de registros retornados pela consulta. Se menor ou igual a zero, não será considerado.
		/// </summary>
		public int RangeStart { get; set; } = 0;

		/// <summary>
		/// Obtém ou define o fator de paginação, para que seja limitada a quantidade de registros retornados pela consulta. Se menor ou igual a zero, não será considerado.
		/// </summary>
		public int RangeEnd { get; set; } = 0;

		/// <summary>
		/// Obtém a deficção da ordenação dos registros que devem ser retornados pela consulta.
		/// </summary>
		public IList<SortDefinition> Sort { get; set; }

		#endregion Public-Properties
	}
}
