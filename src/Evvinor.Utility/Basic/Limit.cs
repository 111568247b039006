/*
 * Chooses between a lower and an upper bound, stored as a byte; zero is unnamed.
 */
namespace Evvinor.Utility.Basic
{
    public enum Limit : byte
    {
        Minimum = 1,
        Maximum = 2,
    }
}
