using System.Linq.Expressions;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Essa classe reescreve uma expressão passada em um método LINQ, substituindo todos os parâmetros existentes na expressão
    /// pelo parâmetro informado no construtor, o que generaliza a expressão para que possa ser utilizada em outra coleção
    /// de objetos, sendo esse completamente diferente da coleção original que iniciou a consulta LINQ.
    /// </summary>
    public class ExpressionPredicateRewriter : ExpressionVisitor
    {
        private readonly ParameterExpression _parameter;

        /// <summary>
        /// Every parameter node, whatever its name or type, is replaced by the same one, so lambdas
        /// with several parameters collapse into one and types must match or building fails.
        /// </summary>
        protected override Expression VisitParameter(ParameterExpression node) => _parameter;

        /// <summary>
        /// The parameter given here is the only one the rewritten expression will reference.
        /// </summary>
        public ExpressionPredicateRewriter(ParameterExpression parameterExpression) => _parameter = parameterExpression;
    }
}
