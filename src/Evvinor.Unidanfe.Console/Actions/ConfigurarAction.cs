/*
 * Action whose Initialize sends no parameters, so the DLL receives only the two folder settings
 * InitDLL passes first.
 */
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Console.Actions.Contract;

namespace Evvinor.Unidanfe.Console.Actions
{
    /// <summary>
    /// Ação Configurar
    /// </summary>
    internal class ConfigurarAction : IAction
    {
        public void Initialize(UnidanfeConfiguration configuration)
        {
            //Não desenvolvido
        }
    }
}
