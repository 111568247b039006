using Evvinor.Unidanfe.Configurations;

namespace Evvinor.Unidanfe.Console.Actions
{
    /// <summary>
    /// Ação ContaEmail
    /// </summary>
    internal class ContaEmailAction : DFEAction
    {
        /// <summary>
        /// Hides DFEAction.Initialize with new, so a call through IAction still runs the base
        /// method and sets all DFE parameters.
        /// </summary>
        public new void Initialize(UnidanfeConfiguration configuration)
        {
            //Não desenvolvido, pois usa uma parametrização a parte
        }
    }
}
