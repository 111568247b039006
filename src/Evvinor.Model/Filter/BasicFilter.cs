using Evvinor.Model.Filter.Abstract;

namespace Evvinor.Model.Filter
{
    /// <summary>
    /// Concrete sort and paging filter with no extra criteria.
    /// </summary>
    public class BasicFilter : SortedAndRangedFilter
    {
        #region Constructors

        /// <summary>
        ///	Para uso da serialização e da injeção de dependência.
        /// </summary>
        public BasicFilter()
        { }

        #endregion Constructors
    }
}
