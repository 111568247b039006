/*
 * Sends Extension nodes that are CustomExpression to their own Accept method, giving double
 * dispatch; any other extension node gets the standard ExpressionVisitor handling.
 */
using System.Linq.Expressions;

namespace Evvinor.Utility.Basic
{
    public abstract class CustomExpressionVisitor : ExpressionVisitor
    {
		protected override Expression VisitExtension(Expression node)
		{
			return node is CustomExpression customExpression ? Visit(customExpression) : base.VisitExtension(node);
		}

		protected Expression Visit(CustomExpression node)
		{
			if (node == null) { return null; }
			return node.Accept(this);
        }
	}
}
