/*
 * Declares one call with no input that returns a contract as a string.
 */
namespace Evvinor.Utility.Contract
{
    public interface IContractorDetailsRetriever
    {
        string GetContract();
    }
}
