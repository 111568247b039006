using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Evvinor.Business.DFe.ConsumirServico.Contracts
{
    /// <summary>
    /// Requisição HTTP a um web service.
    /// </summary>
    public class TransportRequest
    {
        /// <summary>
        /// Verbo HTTP.
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// URI de destino.
        /// </summary>
        public string RequestUri { get; set; }

        /// <summary>
        /// Corpo da requisição (nulo: sem corpo).
        /// </summary>
        public HttpContent HttpContent { get; set; }

        /// <summary>
        /// Tempo limite até o cabeçalho da resposta, em milissegundos.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Não escolher certificado de cliente automaticamente.
        /// </summary>
        public bool DisableAutomaticClientCertificateSelection { get; set; }

        /// <summary>
        /// Seguir redirecionamentos.
        /// </summary>
        public bool AllowAutoRedirect { get; set; }

        /// <summary>
        /// Usar cookies.
        /// </summary>
        public bool UseCookies { get; set; }

        /// <summary>
        /// Devolver a resposta assim que o cabeçalho chegar, sem ler o corpo.
        /// </summary>
        public bool ResponseHeadersRead { get; set; }

        /// <summary>
        /// Usar o proxy.
        /// </summary>
        public bool UseProxy { get; set; }

        /// <summary>
        /// Proxy da comunicação.
        /// </summary>
        public IWebProxy Proxy { get; set; }

        /// <summary>
        /// Cabeçalhos da requisição.
        /// </summary>
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
    }
}
