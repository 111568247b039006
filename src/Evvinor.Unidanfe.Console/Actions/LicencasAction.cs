/*
 * Action whose Initialize sets no parameters; InitDLL still passes both folder settings before
 * calling it.
 */
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Console.Actions.Contract;

namespace Evvinor.Unidanfe.Console.Actions
{
    /// <summary>
    /// Ação Licencas
    /// </summary>
    internal class LicencasAction : IAction
    {
        public void Initialize(UnidanfeConfiguration configuration)
        {
            //Não desenvolvido
        }
    }
}
