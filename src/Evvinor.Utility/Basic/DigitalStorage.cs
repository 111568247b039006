/*
 * Byte counts for binary units: a megabyte is 1,048,576 bytes and a gigabyte 1,073,741,824; any
 * other unit counts as one byte.
 */
namespace Evvinor.Utility.Basic
{
    public static class DigitalStorage
    {
		public static long GetBytesInUnit(UnitOfInformation unit)
		{
			switch (unit)
			{
				case UnitOfInformation.Megabyte: return BytesInMegabyte;
				case UnitOfInformation.Gigabyte: return BytesInGigabyte;
				default: return 1;
			}
		}

		public const long BytesInMegabyte = 1024 * 1024;

		public const long BytesInGigabyte = BytesInMegabyte * 1024;
	};
}
