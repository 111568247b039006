using System.Threading.Tasks;
using Evvinor.Gemini.Utility.Model;
using Evvinor.Utility.Web.Basic.Api;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Classe auxiliar de versão
    /// </summary>
    public static class VersionHelper
    {
        /// <summary>
        /// Verificar se a versão está atualizada
        /// </summary>
        /// <param name="client">Cliente de integração com a API</param>
        /// <param name="silent">Silencioso (sem a caixa de espera)</param>
        /// <returns></returns>
        public static async Task<CheckVersionResult> Check(ApiClient client, bool silent = false)
        {
            // Only a successful response whose value equals the local assembly version counts as
            // current; any other string, including one that differs only in format, is treated as
            // outdated.
            var response = await client.Get<string>("Api/Auth/Version/", null, silent, false, false);

            if(!response.Success)
            {
                return CheckVersionResult.Failed;
            }

            if(response.Value == WorkstationInfo.Version)
            {
                return CheckVersionResult.Success;
            }

            // An outdated client restarts the watchdog with the force-update argument before
            // reporting the result.
            WatchdogHelper.Run("--forceupdate");
            return CheckVersionResult.Outdated;
        }
    }
}
