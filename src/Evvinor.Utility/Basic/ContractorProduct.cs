/*
 * Base for products created per contractor; in a test environment both the name and the DNS-safe
 * name get a "TEST-" prefix, e.g. "billing" becomes "TEST-billing". DependencyManager.Resolver
 * must be set before any instance is built, because the constructor asks it for
 * ApplicationConfiguration.
 */
using Evvinor.Utility.Contract;

namespace Evvinor.Utility.Basic
{
    public abstract class ContractorProduct : IContractorProduct
    {
        public string Name { get; private set; }
        public string DnsSafeName { get; private set; }

        public ContractorProduct(string name, string dnsSafeName)
        {
            Name = name;
            DnsSafeName = dnsSafeName;
            var applicationConfiguration = DependencyManager.Resolver.GetService<ApplicationConfiguration>();
            if (applicationConfiguration != null && applicationConfiguration.TestEnvironment)
            {
                Name = "TEST-" + name;
                DnsSafeName = "TEST-" + dnsSafeName;
            }
        }

        public abstract void Delete(string contractorIdentifier);
    }
}
