using Evvinor.Model.Filter.Abstract;

namespace Evvinor.Model.Filter
{
    /// <summary>
    /// Concrete sort and paging filter that also carries ReferenceID for a parent entity.
    /// </summary>
    public class BasicSubordinateFilter : SubordinateAndSortedAndRangedFilter
    {
        #region Constructors

        /// <summary>
        ///	Para uso da serialização e da injeção de dependência.
        /// </summary>
        public BasicSubordinateFilter()
        { }

        #endregion Constructors
    }
}
