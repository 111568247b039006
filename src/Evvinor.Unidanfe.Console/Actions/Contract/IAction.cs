using Evvinor.Unidanfe.Configurations;

namespace Evvinor.Unidanfe.Console.Actions.Contract
{
    /// <summary>
    /// IAction
    /// </summary>
    internal interface IAction
    {
        /// <summary>
        /// Inicializar a configuração da DLL
        /// </summary>
        /// <param name="configuration">Configuração da DLL</param>
        void Initialize(UnidanfeConfiguration configuration);
    }
}
