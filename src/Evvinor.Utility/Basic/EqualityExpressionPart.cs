/*
 * Carries one condition as plain data: a lambda, a value, a comparison operator and a logical
 * operator, with no behavior of its own.
 */
using System.Linq.Expressions;

namespace Evvinor.Utility.Basic
{
	public sealed class EqualityExpressionPart
	{
		public LambdaExpression Lambda { get; set; }

		public object Value { get; set; }

		public ComparisonOperator ComparisonOperator { get; set; }

		public LogicalOperator LogicalOperator { get; set; }
	}
}
