/*
 * Lists eight byte-backed comparison kinds, with Like and its case-sensitive variant kept as
 * separate values.
 */
namespace Evvinor.Utility.Basic
{
    public enum ComparisonOperator : byte
    {
        Equal = 1,
        NotEqual = 2,
        Greater = 3,
        GreaterOrEqual = 4,
        Lower = 5,
        LowerOrEqual = 6,
        Like = 7,
        LikeCaseSensitive = 8,
    }
}
