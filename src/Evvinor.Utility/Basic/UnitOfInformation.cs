/*
 * Names three sizes of information as byte values 1 to 3; there is no member for plain bytes.
 */
namespace Evvinor.Utility.Basic
{
    public enum UnitOfInformation : byte
    {
        Kilobyte = 1,
        Megabyte = 2,
        Gigabyte = 3
    }
}
