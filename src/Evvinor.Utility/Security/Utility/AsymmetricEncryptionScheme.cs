/*
 * Names five hash algorithms as byte values 0 to 4, so a default-initialised value is MD5.
 */
namespace Evvinor.Utility.Security.Utility
{
    public enum AsymmetricEncryptionScheme : byte
    {
        MD5 = 0,
        SHA1 = 1,
        SHA256 = 2,
        SHA384 = 3,
        SHA512 = 4
    }
}
