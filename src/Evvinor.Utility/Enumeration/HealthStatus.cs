/*
 * Names three health states, OK, Warning and Error, as int values 1 to 3.
 */
namespace Evvinor.Utility.Enumeration
{
    public enum HealthStatus
    {
        OK = 1,
        Warning = 2,
        Error = 3
    }
}
