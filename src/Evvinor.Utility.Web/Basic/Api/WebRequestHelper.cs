using System.Net;
using System.Net.Cache;

namespace Evvinor.Utility.Web.Basic.Api
{
    /// <summary>
    /// Classe estática que auxilia na realização de Requisições Web.
    /// </summary>
    public static class WebRequestHelper
    {
        /// <summary>
        /// Informações sobre o cache local
        /// </summary>
        private static readonly RequestCachePolicy _cachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

        /// <summary>
        /// Realiza a chamada da URL e retorna se ocorreu erro ou ok.
        /// </summary>
        /// <param name="url">URL a ser chamada</param>
        /// <returns>Retorna se ocorreu com sucesso ou não a chamada da URL</returns>
        public static bool HealthCheck(string url)
        {
            try
            {
                // Non-HTTP schemes give a request of another type, and the check returns false.
                var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                if (httpWebRequest != null)
                {
                    // No cache and no keep-alive, so each check opens a new connection to the
                    // server.
                    httpWebRequest.KeepAlive = false;
                    httpWebRequest.CachePolicy = _cachePolicy;
                    using (var httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                    {
                        if (httpWebResponse != null)
                        {
                            // Only 200 counts; other 2xx codes return false, and error statuses
                            // throw and are caught.
                            return httpWebResponse.StatusCode == HttpStatusCode.OK;
                        }
                    }
                }
            }
            catch
            {
                // A bad URL, DNS failure, timeout or error status all report as unreachable.
                return false;
            }
            return false;
        }
    }
}
