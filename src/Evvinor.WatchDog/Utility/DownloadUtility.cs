using System.Net;
using System.Text;

namespace Evvinor.WatchDog.Utility
{
    /// <summary>
    /// Auxiliar de downloads do WatchDog.
    /// </summary>
    public static class DownloadUtility
    {
        /// <summary>
        /// Cria o <see cref="WebClient"/> usado para consultar e baixar as atualizações.
        /// </summary>
        public static WebClient CreateWebClient()
        {
            return new WebClient { Encoding = Encoding.UTF8 };
        }
    }
}
