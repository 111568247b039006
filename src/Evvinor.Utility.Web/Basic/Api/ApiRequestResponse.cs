using System.Net;

namespace Evvinor.Utility.Web.Basic.Api
{
    /// <summary>
    /// Resultado retornado de uma requisição API
    /// </summary>
    /// <typeparam name="TValue">Tipo do resultado retornado com o sucesso da requisição na API.</typeparam>
    public class ApiRequestResponse<TValue>
    {
        /// <summary>
        /// Determina se a requisição <see cref="ApiClient"/> foi bem sucedida >= HttpStatusCode.Ok && < HttpStatusCode.Ambiguous
        /// Chama <see cref="HttpResponseMessage.IsSuccessStatusCode"/> para definir se é sucesso ou não.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Obtém o status da HTTP resposta.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Obtém resultado retornado pela API de forma assíncrona.
        /// </summary>
        public TValue Value { get; set; }
    }
}
