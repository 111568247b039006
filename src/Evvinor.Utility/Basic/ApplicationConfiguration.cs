/*
 * Application settings; when TestEnvironment is true, ContractorProduct prefixes names with
 * "TEST-".
 */
namespace Evvinor.Utility.Basic
{
    public class ApplicationConfiguration
    {
		public bool TestEnvironment { get; set; }
        public byte ObsoleteDataAgeInDays { get; set; }
    }
}
