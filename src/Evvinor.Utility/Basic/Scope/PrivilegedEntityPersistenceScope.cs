using System;
using System.Collections.Generic;
using Evvinor.Exceptions;
using Evvinor.Globalization;
using Evvinor.Utility.Contract;

namespace Evvinor.Utility.Basic.Scope
{
    /// <summary>
    /// Escopo de inclusão elevado de entidade sensível.
    /// </summary>
    public sealed class PrivilegedEntityPersistenceScope : IScope, IDisposable
    {
        #region Private properties        
        /// <summary>
        /// Resolved per access, not cached, so the scope always uses the storage the resolver
        /// currently returns.
        /// </summary>
        private static IExecutionStorage GetStorage() => 
            DependencyManager.Resolver.GetService<IExecutionStorage>();

        private bool _terminated;

        /// <summary>
        /// Serves as the storage key, limiting each storage to one current scope of this type.
        /// </summary>
        private static Type _type = typeof(PrivilegedEntityPersistenceScope);
        #endregion

        #region Static properties
        /// <summary>
        /// Escopo atual para a iteração de execução.
        /// </summary>
        public static PrivilegedEntityPersistenceScope Current =>
            GetStorage().Get<PrivilegedEntityPersistenceScope>(_type);
        #endregion

        #region Constructors        
        /// <summary>
        /// Inicializa uma nova instância de <see cref="PrivilegedEntityPersistenceScope"/>.
        /// </summary>
        public PrivilegedEntityPersistenceScope()
        {
            // A second scope while one is current throws before registering, so the first one
            // stays current.
            if (Current != default)
            {
                throw new BasicException(
                    InternalTranslationManager.Exception.Get("PrivilegedEntityInclusionScope_Excecao001")
                );
            }
            GetStorage().Set(_type, this);
        }
        #endregion

        #region Operations
        /// <summary>
        /// Termina o escopo.
        /// </summary>
        private void Terminate()
        {
            if (_terminated)
            {
                return;
            }
            // Guards against a second removal when Dispose follows Complete, as in a using block.
            _terminated = true;
            GetStorage().Remove(_type);
        }

        /// <summary>
        /// Conclui o escopo.
        /// </summary>
        public void Complete() => Terminate();

        /// <summary>
        /// Libera os recursos do objeto.
        /// </summary>
        public void Dispose() => Terminate();
    }
    #endregion
}
