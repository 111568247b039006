/*
 * Names eight AWS regions as byte values from 1 to 8; no member has the value zero.
 */
namespace Evvinor.Utility.AWS.Enumeration
{
    public enum AwsRegionEndpoint : byte
    {
        SAEast1 = 1,
        USEast1 = 2,
        USEast2 = 3,
        EUCentral1 = 4,
        EUWest1 = 5,
        EUWest2 = 6,
        EUWest3 = 7,
        EUNorth1 = 8,
    }
}
