using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Console.Actions.Contract;

namespace Evvinor.Unidanfe.Console.Actions
{
    /// <summary>
    /// Ação EnviaEmail
    /// </summary>
    internal class EnviaEmailAction : IAction
    {
        /// <summary>
        /// Sets no parameters here; only the library is initialized before running.
        /// </summary>
        public void Initialize(UnidanfeConfiguration configuration)
        {
            //Não desenvolvido, pois usa uma parametrização a parte
        }
    }
}
