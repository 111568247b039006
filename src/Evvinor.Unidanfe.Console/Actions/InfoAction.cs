/*
 * Asks the DLL for one information parameter and writes the answer through ConsoleWriter, wrapped
 * in UnidanfeResult tags on their own lines.
 */
using System;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Console.Actions.Contract;

namespace Evvinor.Unidanfe.Console.Actions
{
    /// <summary>
    /// Ação Info
    /// </summary>
    internal class InfoAction : IAction
    {
        public void Initialize(UnidanfeConfiguration configuration)
        {
            // The lambda runs inside the GetParameter argument, so any action other than INFO
            // throws NotImplementedException before the DLL is queried.
            Func<string> parametro = () =>
            {
                if (configuration.AcaoDLL == Enumerations.AcoesDLL.INFO)
                {
                    return "contasemail";
                }

                throw new NotImplementedException($"Opção de informação não implementada: '({configuration.AcaoDLL})'");
            };

            var result = UnidanfeDLL.GetParameter(parametro());
            ConsoleWriter.WriteLine(() => $"<UnidanfeResult>{Environment.NewLine}{result}{Environment.NewLine}</UnidanfeResult>", configuration);
        }
    }
}
