using Evvinor.Model.Entity.Contract;

namespace Evvinor.Model.Filter.Contract
{
	/// <summary>
	/// Define as propriedades uma entidade de relacionamento ou subordinada, com ordenação e limite da consulta.
	/// </summary>
    public interface ISubordinateFilter : ISortedAndRangedFilter
    {
        #region Properties

        /// <summary>
        /// Obtém ou define a referência para a entidade pai.
        /// </summary>
        long ReferenceID { get; set; }

        #endregion Properties
    }
}
