/*
 * Runs ApiClient against a local HttpListener whose answer depends only on the path: a fixed item,
 * an echo, a 500 with a message, a 401, empty 200s, and 404 for anything else. The constructor
 * starts the listener and its serving loop, points ApiConfig at it, and builds a client whose four
 * callbacks count the before and after hooks, record error messages and count 401 renewals. Each
 * test then checks those counters alongside the call results. StartListener is also used by the
 * file-transfer tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Evvinor.Utility.Web.Basic.Api;
using Xunit;

namespace Evvinor.Tests.Libs
{
    /// <summary>
    /// Shares the ApiConfig collection because Configure changes a process-wide base address.
    /// </summary>
    [Collection(nameof(ApiConfig))]
    public class ApiClientTests : IDisposable
    {
        public sealed class Item
        {
            public string Name { get; set; }
        }

        private readonly HttpListener _listener;
        private readonly List<string> _requests = new List<string>();
        private readonly List<string> _messages = new List<string>();
        /// <summary>
        /// These count calls to the client's first, second and fourth callbacks.
        /// </summary>
        private int _before, _after, _unauthorized;
        private readonly ApiClient _client;

        public ApiClientTests()
        {
            _listener = StartListener(out var port);
            Task.Run(Serve);
            ApiConfig.Configure(new Uri($"http://127.0.0.1:{port}/"));
            _client = new ApiClient(
                silent => { _before++; return Task.FromResult(true); },
                silent => { _after++; return Task.FromResult(true); },
                (message, details, silent, wait) => { lock (_messages) { _messages.Add(message + " | " + details); } return Task.FromResult(true); },
                () => { _unauthorized++; return Task.FromResult(true); });
        }

        /// <summary>
        /// Um HttpListener já iniciado em 127.0.0.1, numa porta livre.
        /// </summary>
        internal static HttpListener StartListener(out int port)
        {
            // Binding to port 0 lets the operating system pick a free port, which is read back and
            // then released so HttpListener can use it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            return listener;
        }

        /// <summary>
        /// Servidor da API de teste: responde pelo caminho e devolve o corpo recebido.
        /// </summary>
        private async Task Serve()
        {
            // The loop runs until Dispose closes the listener, which makes GetContextAsync throw
            // so the loop returns.
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); } catch { return; }
                var request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream)) { body = reader.ReadToEnd(); }
                // Each request is logged as "METHOD path body"; an empty body leaves a trailing
                // space, as in "DELETE /Api/Item/5 ".
                lock (_requests) { _requests.Add($"{request.HttpMethod} {request.Url.AbsolutePath} {body}"); }
                var response = context.Response;
                var answer = "";
                switch (request.Url.AbsolutePath)
                {
                    case "/Api/Item/": answer = "{\"Name\":\"alfa\"}"; break;
                    case "/Api/Echo/": answer = body; break;
                    case "/Api/Falha/": response.StatusCode = 500; answer = "{\"Message\":\"Falhou no servidor\"}"; break;
                    case "/Api/Sessao/": response.StatusCode = 401; break;
                    // Both of these paths return 200 with an empty body.
                    case "/Api/Item/5": case "/Api/Nada/": break;
                    // Unknown paths, including /Api/Inexistente/1, get 404.
                    default: response.StatusCode = 404; break;
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                response.ContentType = "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        [Fact]
        public async Task ApiClient_GetPostPutDelete()
        {
            var get = await _client.Get<Item>("Api/Item/");
            Assert.True(get.Success);
            Assert.Equal("alfa", get.Value.Name);
            var post = await _client.Post<Item, Item>("Api/Echo/", new Item { Name = "beta" });
            Assert.Equal("beta", post.Value.Name);
            Assert.True(await _client.Put("Api/Nada/", new Item { Name = "gama" }));
            // Delete appends the id to the path, giving /Api/Item/5.
            Assert.True(await _client.Delete("Api/Item/", 5));
            Assert.True(await _client.Get("Api/Nada/"));
            Assert.Contains("PUT /Api/Nada/ {\"Name\":\"gama\"}", _requests);
            Assert.Contains("DELETE /Api/Item/5 ", _requests);
            // Each of the five calls runs the before and after callbacks exactly once.
            Assert.Equal(5, _before);
            Assert.Equal(5, _after);
            Assert.Empty(_messages);
        }

        [Fact]
        public async Task ApiClient_MostraOErroDaFalha()
        {
            var errorActions = 0;
            // The trailing lambda is the per-call error action, and it runs once for each failed
            // call here.
            var failure = await _client.Post<Item, Item>("Api/Falha/", new Item(), () => errorActions++);
            Assert.False(failure.Success);
            Assert.Equal(HttpStatusCode.InternalServerError, failure.StatusCode);
            Assert.Null(failure.Value);
            Assert.False(await _client.Delete("Api/Inexistente/", 1, () => errorActions++));
            Assert.Equal(2, errorActions);
            // The message is the JSON Message field when the body has one, otherwise the status
            // description "Not Found", followed by the full request address.
            Assert.Equal(new[]
            {
                $"Falhou no servidor | {ApiConfig.BaseAddress}Api/Falha/",
                $"Not Found | {ApiConfig.BaseAddress}Api/Inexistente/1",
            }, _messages);

            // Sem processar o erro, a falha volta calada.
            Assert.False(await _client.Get("Api/Falha/", processError: false));
            // With processError false no message is recorded, so the count stays at 2.
            Assert.Equal(2, _messages.Count);
        }

        [Fact]
        public async Task ApiClient_401ChamaARenovacaoSemMensagem()
        {
            // A 401 calls the renewal callback instead of producing an error message.
            var result = await _client.Get<Item>("Api/Sessao/");
            Assert.False(result.Success);
            Assert.Equal(HttpStatusCode.Unauthorized, result.StatusCode);
            Assert.Equal(1, _unauthorized);
            Assert.Empty(_messages);
        }
    }
}
