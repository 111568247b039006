using System.Collections.Generic;
using Evvinor.Model.Filter.Contract;
using Evvinor.Model.Filter.Utility;

namespace Evvinor.Model
{
    /// <summary>
    /// Classe de extensão de filtros.
    /// </summary>
    public static class FilterExtensions
    {
        #region Public-methods

        /// <summary>
        /// Obtem as definições de ordenação do filtro.
        /// </summary>
        /// <param name="filter">O filtro.</param>
        /// <returns>Lista de definições de ordenação. Caso deja nula ou não tenha valores, retorna uma lista vazia.</returns>
        public static IList<SortDefinition> GetSortDefintions(this ISortedAndRangedFilter filter)
        {
            // A null filter or a null Sort both give an empty list, so callers can enumerate or
            // add without checking.
            var retVal = filter?.Sort;

            if (retVal == null)
            {
                // The new list is not assigned back to the filter, so items added to it are lost.
                retVal = [];
            }

            return retVal;
        }

        #endregion Public-methods
    }
}
