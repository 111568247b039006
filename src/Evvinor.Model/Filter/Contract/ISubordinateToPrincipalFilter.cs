using Evvinor.Model.Entity.Contract;

namespace Evvinor.Model.Filter.Contract
{
	/// <summary>
	/// Define as propriedades uma entidade subordinada a do tipo 1 para 1 ou 1 para 0 para uma entidade principal, com ordenação e limite da consulta.
	/// </summary>
    public interface ISubordinateToPrincipalFilter : ISortedAndRangedFilter
    {
        #region Properties

        /// <summary>
        /// Obtém ou define a referência para a entidade principal.
        /// </summary>
        long PrincipalID { get; set; }

        #endregion Properties
    }
}
