using System.Net;

namespace Evvinor.Business.DFe.Utility
{
    /// <summary>
    /// Servidor proxy da comunicação com os web services.
    /// </summary>
    public static class Proxy
    {
        /// <summary>
        /// Define o proxy: o do sistema, se detectado automaticamente, ou o servidor e a porta
        /// informados, com as credenciais do usuário quando houver.
        /// </summary>
        public static IWebProxy DefinirServidor(string servidor, int porta, bool detectarAutomaticamente, string usuario, string senha)
        {
            var proxy = detectarAutomaticamente ? WebRequest.GetSystemWebProxy() : new WebProxy(servidor, porta);
            if (!string.IsNullOrEmpty(usuario))
            {
                proxy.Credentials = new NetworkCredential(usuario, senha);
            }
            return proxy;
        }
    }
}
