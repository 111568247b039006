using Evvinor.Model.Entity.Contract;
using Evvinor.Model.Filter.Contract;

namespace Evvinor.Model.Filter.Abstract
{
    /// <summary>
    /// Define as propriedades de um filtro de uma entidade subordinada ou de relacionamento, com as definições de ordenação e limite da consulta.
    /// </summary>
    public class SubordinateAndSortedAndRangedFilter : SortedAndRangedFilter, IObject, ISortedAndRangedFilter, ISubordinateFilter
    {
        #region Public-Properties

        /// <summary>
        ///   Obtém ou define a referência para a entidade pai.
        /// </summary>
        public long ReferenceID { get; set; }

        #endregion Public-Properties
    }
}
