/*
 * Adds a period length in minutes to the sortable, ranged filter contract.
 */
using Evvinor.Model.Entity.Contract;

namespace Evvinor.Model.Filter.Contract
{
	public interface IPeriodFilter : ISortedAndRangedFilter
	{
		int PeriodMinutes { get; set; }
	}
}
