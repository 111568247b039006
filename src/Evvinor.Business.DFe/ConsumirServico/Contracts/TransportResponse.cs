using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace Evvinor.Business.DFe.ConsumirServico.Contracts
{
    /// <summary>
    /// Resposta HTTP de um web service; ao descartá-la, a conexão é liberada.
    /// </summary>
    public class TransportResponse : IDisposable
    {
        /// <summary>
        /// Resposta do HttpClient.
        /// </summary>
        public HttpResponseMessage HttpResponseMessage { get; set; }

        /// <summary>
        /// Status HTTP da resposta.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Corpo da resposta em stream, quando não há HttpResponseMessage.
        /// </summary>
        public Stream ContentStream { get; set; }

        /// <summary>
        /// Corpo da resposta em texto, quando não há stream.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Cliente que fez a requisição, descartado com a resposta.
        /// </summary>
        internal IDisposable Cliente { get; set; }

        /// <summary>
        /// Libera a resposta e o cliente.
        /// </summary>
        public void Dispose()
        {
            HttpResponseMessage?.Dispose();
            ContentStream?.Dispose();
            Cliente?.Dispose();
        }
    }
}
