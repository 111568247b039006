namespace Evvinor.Utility.AWS.Model.Enumeration
{
    /// <summary>
    /// Unit measurement, copied from Amazon.CloudWatch.StandardUnit
    /// </summary>
    public enum AwsUnit : byte
    {
        /// <summary>
        /// Bits measurement
        /// </summary>
        Bits = 1,
        /// <summary>
        /// TerabytesSecond measurement
        /// </summary>
        TerabytesSecond = 2,
        /// <summary>
        /// Terabytes measurement
        /// </summary>
        Terabytes = 3,
        /// <summary>
        /// TerabitsSecond measurement
        /// </summary>
        TerabitsSecond = 4,
        /// <summary>
        /// Terabits measurement
        /// </summary>
        Terabits = 5,
        /// <summary>
        /// Seconds measurement
        /// </summary>
        Seconds = 6,
        /// <summary>
        /// Percent measurement
        /// </summary>
        Percent = 7,
        /// <summary>
        /// None measurement
        /// </summary>
        None = 8,
        /// <summary>
        /// Milliseconds measurement
        /// </summary>
        Milliseconds = 9,
        /// <summary>
        /// Microseconds measurement
        /// </summary>
        Microseconds = 10,
        /// <summary>
        /// MegabytesSecond measurement
        /// </summary>
        MegabytesSecond = 11,
        /// <summary>
        /// Megabytes measurement
        /// </summary>
        Megabytes = 12,
        /// <summary>
        /// MegabitsSecond measurement
        /// </summary>
        MegabitsSecond = 13,
        /// <summary>
        /// Megabits measurement
        /// </summary>
        Megabits = 14,
        /// <summary>
        /// Kilobytes measurement
        /// </summary>
        Kilobytes = 15,
        /// <summary>
        /// KilobitsSecond measurement
        /// </summary>
        KilobitsSecond = 16,
        /// <summary>
        /// Kilobits measurement
        /// </summary>
        Kilobits = 17,
        /// <summary>
        /// GigabytesSecond measurement
        /// </summary>
        GigabytesSecond = 18,
        /// <summary>
        /// Gigabytes measurement
        /// </summary>
        Gigabytes = 19,
        /// <summary>
        /// GigabitsSecond measurement
        /// </summary>
        GigabitsSecond = 20,
        /// <summary>
        /// Gigabits measurement
        /// </summary>
        Gigabits = 21,
        /// <summary>
        /// CountSecond measurement
        /// </summary>
        CountSecond = 22,
        /// <summary>
        /// Count measurement
        /// </summary>
        Count = 23,
        /// <summary>
        /// BytesSecond measurement
        /// </summary>
        BytesSecond = 24,
        /// <summary>
        /// Bytes measurement
        /// </summary>
        Bytes = 25,
        /// <summary>
        /// BitsSecond measurement
        /// </summary>
        BitsSecond = 26,
        /// <summary>
        /// KilobytesSecond measurement
        /// </summary>
        KilobytesSecond = 27
    }
}
