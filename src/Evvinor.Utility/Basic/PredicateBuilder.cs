using System;
using System.Linq.Expressions;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Fornece métodos auxiliares para criar predicados <see cref="Expression{TDelegate}"/>
    /// de forma dinâmica, encapsulando critérios de filtragem em dados.
    /// </summary>
    public static class PredicateBuilder
    {
        /// <summary>
        /// Cria uma expressão predicado (<see cref="Expression{T}"/> de <see cref="Func{TEntity, Boolean}"/>) que
        /// retorna <c>true</c> para todos os itens.
        /// </summary>
        /// <typeparam name="T">Tipo que será analisado no predicado.</typeparam>
        /// <returns>
        /// Uma expressão (<see cref="Expression{T}"/>) com uma função delegate (<see cref="Func{TEntity, Boolean}"/>) onde o único item
        /// retornado é <c>true</c>.
        /// </returns>
        public static Expression<Func<T, bool>> Create<T>() =>
            x => true;

        /// <summary>
        /// Cria uma expressão predicado (<see cref="Expression"/> de <see cref="Func{TEntity, Boolean}"/>) que usa a <see cref="Func{TEntity, Boolean}"/> 
        /// fornecida.
        /// </summary>
        /// <typeparam name="TObject">
        /// Tipo que será analisado no predicado.
        /// </typeparam>
        /// <param name="expression">
        /// Expressão (<see cref="Expression"/> de <see cref="Func{TEntity, Boolean}"/>) que será usada pela expressão predicado.
        /// </param>
        /// <returns>
        /// Uma expressão (<see cref="Expression"/> de <see cref="Func{TEntity, Boolean}"/>) com o <c>delegate</c> da <see cref="Func{TEntity, Boolean}"/> fornecida.
        /// </returns>
        public static Expression<Func<TObject, bool>> Create<TObject>(Expression<Func<TObject, bool>> expression) =>
            expression;
    }
}
