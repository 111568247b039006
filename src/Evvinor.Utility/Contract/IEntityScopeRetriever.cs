/*
 * Declares one call that opens an IScope for an entity given by its numeric ID.
 */
namespace Evvinor.Utility.Contract
{
    public interface IEntityScopeRetriever
    {
        IScope CreateScope(long entityID);
    }
}
