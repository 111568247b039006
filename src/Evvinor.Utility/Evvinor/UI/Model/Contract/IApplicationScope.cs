/*
 * Takes an IEntityScopeRetriever type parameter marked out, so the interface is covariant in it,
 * and exposes a flag for scoping to the principal plus a string from GetEntityScopeRetriever.
 */
using Evvinor.Utility.Contract;

namespace Evvinor.UI.Model.Contract
{
    public interface IApplicationScope<out TEntityScopeRetriever> where TEntityScopeRetriever : IEntityScopeRetriever
    {
        bool ScopedToPrincipal { get; }

        string GetEntityScopeRetriever();
    }
}
