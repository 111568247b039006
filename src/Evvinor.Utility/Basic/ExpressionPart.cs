/*
 * Pairs a lambda expression with a value, without any behavior.
 */
using System.Linq.Expressions;

namespace Evvinor.Utility.Basic
{
	public sealed class ExpressionPart
	{
		public LambdaExpression Lambda { get; set; }
		public object Value { get; set; }
	}
}
