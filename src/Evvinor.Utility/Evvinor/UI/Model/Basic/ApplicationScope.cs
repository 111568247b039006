/*
 * Describes a scope by its retriever type; GetEntityScopeRetriever returns that type's full name,
 * the key EntityScopeRetrieverRegistry uses to find the instance.
 */
using Evvinor.UI.Model.Contract;
using Evvinor.Utility.Contract;

namespace Evvinor.UI.Model.Basic
{
    public class ApplicationScope<TEntityScopeRetriever> : IApplicationScope<TEntityScopeRetriever> where TEntityScopeRetriever : IEntityScopeRetriever
    {
        public bool ScopedToPrincipal { get; set; }

        public string GetEntityScopeRetriever()
        {
            return typeof(TEntityScopeRetriever).FullName;
        }
	}
}
