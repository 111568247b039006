/*
 * Lazily created singleton that maps retriever type full names, ignoring case, to registered
 * retriever instances; ApplicationScope gives its retriever name in the same full-name form.
 */
using System;
using System.Collections.Generic;
using Evvinor.Utility.Contract;

namespace Evvinor.Utility.Basic
{
    public class EntityScopeRetrieverRegistry
    {
        private EntityScopeRetrieverRegistry() { }

        public static EntityScopeRetrieverRegistry Instance => _instance.Value;

        private static readonly Lazy<EntityScopeRetrieverRegistry> _instance  = new Lazy<EntityScopeRetrieverRegistry>(() => new EntityScopeRetrieverRegistry());

        private readonly Dictionary<String, IEntityScopeRetriever> _scoperetrieverByType = new Dictionary<string, IEntityScopeRetriever>(StringComparer.OrdinalIgnoreCase);

        public void Register(IEntityScopeRetriever retriever)
        {
            // Keyed by the instance's runtime type, so registering a second retriever of the same
            // type replaces the first.
            _scoperetrieverByType[retriever.GetType().FullName] = retriever;
        }

        public IEntityScopeRetriever Get(String typeName)
        {
            // Empty or unregistered names return null rather than throwing.
            if (string.IsNullOrEmpty(typeName)) { return null; }
            _scoperetrieverByType.TryGetValue(typeName, out IEntityScopeRetriever instance);
            return instance;
        }
    }
}
