/*
 * Sends one HTTP request per call on a new HttpClientHandler and HttpClient built from the
 * TransportRequest options, blocking until the response headers (or the whole body) arrive. The
 * time limit comes from a cancellation token instead of HttpClient.Timeout. On success the client
 * is handed to the TransportResponse, so disposing the response releases it. On failure the client
 * is disposed here; an expired limit becomes TimeoutException and anything else is rethrown.
 */
using System;
using System.Net.Http;
using System.Threading;
using Evvinor.Business.DFe.ConsumirServico.Contracts;

namespace Evvinor.Business.DFe.ConsumirServico.Transport
{
    /// <summary>
    /// Cria o executor das requisições HTTP.
    /// </summary>
    public static class ApiTransportExecutorFactory
    {
        /// <summary>
        /// Cria um executor sobre HttpClient.
        /// </summary>
        public static ApiTransportExecutor Create() => new ApiTransportExecutor();
    }

    /// <summary>
    /// Executa uma requisição HTTP com HttpClient, com as opções da requisição.
    /// </summary>
    public class ApiTransportExecutor
    {
        /// <summary>
        /// Envia a requisição e devolve a resposta (o corpo fica por ler quando
        /// ResponseHeadersRead). O tempo limite esgotado lança TimeoutException.
        /// </summary>
        public TransportResponse Execute(TransportRequest requisicao)
        {
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = requisicao.AllowAutoRedirect,
                UseCookies = requisicao.UseCookies,
                UseProxy = requisicao.UseProxy,
                ClientCertificateOptions = requisicao.DisableAutomaticClientCertificateSelection ? ClientCertificateOption.Manual : ClientCertificateOption.Automatic
            };
            if (requisicao.UseProxy && requisicao.Proxy != null)
            {
                handler.Proxy = requisicao.Proxy;
            }
            // The infinite HttpClient timeout removes its built-in default limit, so only the
            // token below bounds the wait.
            var cliente = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
            var mensagem = new HttpRequestMessage(new HttpMethod(requisicao.Method), requisicao.RequestUri) { Content = requisicao.HttpContent };
            foreach (var cabecalho in requisicao.Headers)
            {
                // Headers that request headers cannot hold, such as content headers, are skipped
                // silently because TryAdd returns false.
                mensagem.Headers.TryAddWithoutValidation(cabecalho.Key, cabecalho.Value);
            }
            // Cancels after Timeout milliseconds; for example, 30000 cancels 30 s after this
            // point, and -1 means no limit.
            using (var prazo = new CancellationTokenSource(requisicao.Timeout))
            {
                try
                {
                    var resposta = cliente.SendAsync(mensagem, requisicao.ResponseHeadersRead ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead, prazo.Token)
                        .GetAwaiter().GetResult();
                    // The client is not disposed here because, with ResponseHeadersRead, the body
                    // is still read through it later.
                    return new TransportResponse { HttpResponseMessage = resposta, StatusCode = resposta.StatusCode, Cliente = cliente };
                }
                catch (OperationCanceledException) when (prazo.IsCancellationRequested)
                {
                    // The filter separates this deadline from other cancellations, which fall
                    // through to the general catch.
                    cliente.Dispose();
                    throw new TimeoutException();
                }
                catch
                {
                    cliente.Dispose();
                    throw;
                }
            }
        }
    }
}
