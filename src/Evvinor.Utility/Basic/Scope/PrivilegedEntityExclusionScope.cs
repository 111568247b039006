using System;
using System.Collections.Generic;
using Evvinor.Exceptions;
using Evvinor.Globalization;
using Evvinor.Utility.Contract;

namespace Evvinor.Utility.Basic.Scope
{
    /// <summary>
    /// Escopo de execulsão elevado de entidade sensível.
    /// </summary>
    public sealed class PrivilegedEntityExclusionScope : IScope, IDisposable
    {
        #region Private properties        
        /// <summary>
        /// Looked up on every call rather than kept, following the storage the resolver hands out
        /// at that time.
        /// </summary>
        private static IExecutionStorage GetStorage() => 
            DependencyManager.Resolver.GetService<IExecutionStorage>();

        private bool _terminated;

        /// <summary>
        /// Used as the storage key, so at most one of these scopes is current per storage.
        /// </summary>
        private static Type _type = typeof(PrivilegedEntityExclusionScope);
        #endregion

        #region Static properties
        /// <summary>
        /// Escopo atual para a iteração de execução.
        /// </summary>
        public static PrivilegedEntityExclusionScope Current =>
            GetStorage().Get<PrivilegedEntityExclusionScope>(_type);
        #endregion

        #region Constructors        
        /// <summary>
        /// Inicializa uma nova instância de <see cref="PrivilegedEntityExclusionScope"/>.
        /// </summary>
        public PrivilegedEntityExclusionScope()
        {
            // Opening a second scope while one is current throws; the existing one stays in place.
            if (Current != default)
            {
                throw new BasicException(
                    InternalTranslationManager.Exception.Get("PrivilegedEntityExclusionScope_Excecao001")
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
            // Makes termination run once, whether Complete, Dispose or both are called.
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
