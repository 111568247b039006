/*
 * Names the two ways of joining conditions, as byte values 1 and 2.
 */
namespace Evvinor.Utility.Basic
{
    public enum LogicalOperator : byte
    {
        And = 1,
        Or = 2,
    }
}
