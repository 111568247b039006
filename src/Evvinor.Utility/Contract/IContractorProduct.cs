/*
 * Declares one operation that deletes by a contractor identifier string and returns nothing.
 */
namespace Evvinor.Utility.Contract
{
    public interface IContractorProduct
    {
        void Delete(string contractorIdentifier);
    }
}
