/*
 * Base for custom expression-tree nodes, reported as Extension nodes and handed to a
 * CustomExpressionVisitor through Accept.
 */
using System.Linq.Expressions;

namespace Evvinor.Utility.Basic
{
	public abstract class CustomExpression : Expression
    {
		public override ExpressionType NodeType => ExpressionType.Extension;

		public override bool CanReduce { get; } = true;

		public abstract Expression Accept(CustomExpressionVisitor visitor);
	}
}
