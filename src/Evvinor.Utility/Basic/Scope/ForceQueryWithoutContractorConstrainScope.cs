using System;
using System.Collections.Generic;
using Evvinor.Exceptions;
using Evvinor.Globalization;
using Evvinor.Utility.Contract;

namespace Evvinor.Utility.Basic.Scope
{
    /// <summary>
    /// Escopo de execução elevada para ignorar as configurações
    /// de restrição de acesso de entidade para contratante.
    /// </summary>
    public sealed class ForceQueryWithoutContractorConstrainScope : IScope, IDisposable
    {
        #region Private properties        
        /// <summary>
        /// Resolved on each access, so every scope works against whatever storage the resolver
        /// returns at that moment.
        /// </summary>
        private static IExecutionStorage GetStorage() => 
            DependencyManager.Resolver.GetService<IExecutionStorage>();

        private bool _terminated;

        /// <summary>
        /// The type is the storage key, which allows only one scope of this kind at a time per
        /// storage.
        /// </summary>
        private static Type _type = typeof(ForceQueryWithoutContractorConstrainScope);
        #endregion

        #region Static properties
        /// <summary>
        /// Escopo atual para a iteração de execução.
        /// </summary>
        public static ForceQueryWithoutContractorConstrainScope Current =>
            GetStorage().Get<ForceQueryWithoutContractorConstrainScope>(_type);
        #endregion

        #region Constructors        
        /// <summary>
        /// Inicializa uma nova instância de <see cref="ForceQueryWithoutContractorConstrainScope"/>.
        /// </summary>
        public ForceQueryWithoutContractorConstrainScope()
        {
            // Scopes of this kind don't nest; a second one throws and leaves the first registered.
            if (Current != default)
            {
                throw new BasicException(
                    InternalTranslationManager.Exception.Get("ForceQueryWithoutContractorConstrainScope_Excecao001")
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
            // Set before removing, so Complete followed by Dispose removes the entry only once.
            _terminated = true;
            GetStorage().Remove(_type);
        }

        /// <summary>
        /// Conclui o escopo.
        /// </summary>
        public void Complete() => Terminate();

        /// <summary>
        /// Libera recursos do objeto.
        /// </summary>
        public void Dispose() => Terminate();
    }
    #endregion
}
