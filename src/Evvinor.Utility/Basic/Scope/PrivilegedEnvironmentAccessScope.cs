using System;
using System.Collections.Generic;
using Evvinor.Exceptions;
using Evvinor.Globalization;
using Evvinor.Utility.Contract;

namespace Evvinor.Utility.Basic.Scope
{
    /// <summary>
    /// Escopo de acesso elevado de ambiente de contratante.
    /// </summary>
    public sealed class PrivilegedEnvironmentAccessScope : IScope, IDisposable
    {
        #region Private properties        
        /// <summary>
        /// Fetched from the resolver each time, so the storage in effect at the call is the one
        /// used.
        /// </summary>
        private static IExecutionStorage GetStorage() => 
            DependencyManager.Resolver.GetService<IExecutionStorage>();

        private bool _terminated;

        /// <summary>
        /// The storage key; one scope of this type can be current per storage.
        /// </summary>
        private static Type _type = typeof(PrivilegedEnvironmentAccessScope);
        #endregion

        #region Static properties
        /// <summary>
        /// Escopo atual para a iteração de execução.
        /// </summary>
        public static PrivilegedEnvironmentAccessScope Current =>
            GetStorage().Get<PrivilegedEnvironmentAccessScope>(_type);
        #endregion

        #region Constructors        
        /// <summary>
        /// Inicializa uma nova instância de <see cref="PrivilegedEnvironmentAccessScope"/>.
        /// </summary>
        public PrivilegedEnvironmentAccessScope()
        {
            // Nesting is refused: constructing while another is current throws and changes
            // nothing.
            if (Current != default)
            {
                throw new BasicException(
                    InternalTranslationManager.Exception.Get("PrivilegedEnvironmentAccessScope_Excecao001")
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
            // Flag set first so later Complete or Dispose calls return without touching storage.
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
