/*
 * Runs one REST operation per instance: an XML request is checked, an HTTPS endpoint is called
 * with a Bearer token or a signed URL, and the JSON reply becomes a typed result that is checked
 * against the operation's XML contract. InicializarServico goes through Preparar, which checks the
 * environment and the request root element, loads the operation's embedded parameters through
 * DefinirConfiguracao and sets Rota. Executar then validates the request and calls the subclass's
 * ExecutarOperacao, which sends through EnviarFiscal, Baixar or RotaTiquete. Every request passes
 * through Enviar, which owns transport, status capture, timed body reading and error mapping.
 * Configuracoes, Rota, the private route and verb fields and HttpStatusCode are shared between
 * these steps, so initialization must come before Executar.
 */
namespace Evvinor.Business.DFe.Servicos.AACBS
{
    /// <summary>
    /// Carries the JSON path where a reply broke the contract; Enviar catches it and reports that
    /// path through ErroContrato.
    /// </summary>
    internal sealed class CampoInvalidoException : System.FormatException
    {
        internal string Caminho { get; }
        internal CampoInvalidoException(string caminho) => Caminho = caminho;
    }

    /// <summary>
    /// Base da integração AACBS.
    /// </summary>
    public abstract class ServicoBase : Evvinor.Business.DFe.Servicos.ServicoBase
    {
        /// <summary>
        /// No BOM, and invalid bytes throw instead of being replaced, so a malformed UTF-8 body
        /// surfaces as an exception that Enviar turns into a contract error.
        /// </summary>
        private static readonly System.Text.Encoding Utf8 = new System.Text.UTF8Encoding(false, true);
        /// <summary>
        /// Token endpoint; set by DefinirConfiguracao and used as the cache key and target in
        /// ObterAutenticacao.
        /// </summary>
        private string emissor;
        /// <summary>
        /// HTTP verb of the operation itself, used by EnviarFiscal and Baixar.
        /// </summary>
        private string metodo;
        /// <summary>
        /// HTTP verb of the token request; stays null when the operation has no login URI and is
        /// not Autenticar itself.
        /// </summary>
        private string metodoAutenticacao;

        internal abstract Servico Operacao { get; }

        internal abstract Evvinor.Business.DFe.Xml.AACBS.RetornoAACBSBase ExecutarOperacao();

        /// <summary>
        /// Drops the enum prefix, e.g. AACBSAutenticar gives "Autenticar"; an enum name shorter
        /// than five characters throws.
        /// </summary>
        private string nomeOperacao => Operacao.ToString().Substring("AACBS".Length);

        /// <summary>
        /// Production URI of the operation; cleared at the start of every Preparar and on failure,
        /// so Executar refuses to run until a preparation succeeds.
        /// </summary>
        internal string Rota { get; private set; }

        /// <summary>
        /// Replaceable clock, read by the expiry check in Baixar and passed to the token cache.
        /// </summary>
        internal System.Func<System.DateTimeOffset> RelogioUtc { get; set; } = () => System.DateTimeOffset.UtcNow;

        /// <summary>
        /// Returns null when no request content is loaded.
        /// </summary>
        internal T LerEnvio<T>() where T : Evvinor.Business.DFe.Xml.AACBS.AACBSBase, new()
            => ConteudoXML == null ? null : Evvinor.Business.DFe.Utility.XMLUtility.Deserializar<T>(ConteudoXML);

        /// <summary>
        /// With no stored reply it returns a fresh T whose ErroLocal is set, so callers always get
        /// an object to inspect.
        /// </summary>
        internal T LerResultado<T>() where T : Evvinor.Business.DFe.Xml.AACBS.RetornoAACBSBase, new()
            => RetornoWSXML == null
                ? new T { ErroLocal = new Evvinor.Business.DFe.Xml.AACBS.ErroLocal() }
                : Evvinor.Business.DFe.Utility.XMLUtility.Deserializar<T>(RetornoWSXML);

        internal void InicializarServico(Evvinor.Business.DFe.Xml.AACBS.AACBSBase xml, Configuracao configuracao)
            => Preparar(() => xml.GerarXML(), configuracao);

        /// <summary>
        /// Parses raw text with DTDs prohibited and no resolver, keeping whitespace; a parse error
        /// surfaces from Preparar as ValidarXMLException.
        /// </summary>
        internal void InicializarServico(string conteudoXML, Configuracao configuracao)
            => Preparar(() =>
            {
                var xml = new System.Xml.XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                using (var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(conteudoXML),
                    new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit }))
                {
                    xml.Load(reader);
                }
                return xml;
            }, configuracao);

        /// <summary>
        /// Both InicializarServico overloads end here; ler is only called inside the try so any
        /// read failure is wrapped.
        /// </summary>
        private void Preparar(System.Func<System.Xml.XmlDocument> ler, Configuracao configuracao)
        {
            // Earlier content, reply and route are cleared first so a failed preparation never
            // leaves a previous request usable.
            LimparConteudoXML();
            LimparRetornoWS();
            Rota = null;
            // The null check and environment check sit outside the try, so their exceptions reach
            // the caller unwrapped.
            Configuracoes = configuracao ?? throw new System.ArgumentNullException(nameof(configuracao));
            ConferirAmbiente();

            try
            {
                var documento = ler();
                var raiz = documento.DocumentElement;
                // Expected root name is the operation name with a lowercase first letter, e.g.
                // "Autenticar" gives "autenticar"; the namespace must match too.
                var esperado = char.ToLowerInvariant(nomeOperacao[0]) + nomeOperacao.Substring(1);
                if (raiz?.LocalName != esperado || raiz.NamespaceURI != "http://www.evvinor.com.br/dfe/aacbs")
                {
                    throw new System.FormatException();
                }
                // Configuracoes is filled from the embedded parameters before base.Inicializar
                // receives the document.
                DefinirConfiguracao();
                base.Inicializar(documento, configuracao);
            }
            catch (System.Exception)
            {
                // Any failure, including configuration loading or base initialization, clears
                // content and Rota and becomes one ValidarXMLException naming the operation.
                LimparConteudoXML();
                Rota = null;
                throw new Evvinor.Exceptions.ValidarXMLException($"AACBS {nomeOperacao}: configuração ou XML de envio inválido.");
            }
        }

        /// <summary>
        /// Only Producao passes; a null configuration fails as well because its null ambient
        /// differs from Producao.
        /// </summary>
        private void ConferirAmbiente()
        {
            if (Configuracoes?.TipoAmbiente != TipoAmbiente.Producao)
            {
                throw new System.InvalidOperationException("AACBS: selecione um ambiente com endpoint publicado. Produção Restrita não possui rota confirmada.");
            }
        }

        /// <summary>
        /// Vincula a operação ao contrato REST já publicado e a seus parâmetros.
        /// </summary>
        protected override void DefinirConfiguracao()
        {
            var parametros = CarregarConfiguracaoEmbutida(Operacao, nomeOperacao);
            // Autenticar uses its own verb; another operation gets a token verb only if its
            // parameters carry a production login URI, read from the Autenticar parameters.
            metodoAutenticacao = Operacao == Servico.AACBSAutenticar ? parametros.MetodoAPI : null;
            if (parametros.RequestURILoginProducao != null)
            {
                metodoAutenticacao = CarregarConfiguracaoEmbutida(Servico.AACBSAutenticar, "Autenticar").MetodoAPI;
            }

            Configuracoes.TipoDFe = parametros.TipoDFe;
            Configuracoes.Servico = parametros.Servico;
            Configuracoes.CodigoUF = parametros.CodigoUF;
            Configuracoes.SchemaVersao = parametros.SchemaVersao;
            Configuracoes.Nome = parametros.Nome;
            Configuracoes.NomeUF = parametros.NomeUF;
            Configuracoes.PadraoNFSe = parametros.PadraoNFSe;
            Configuracoes.Descricao = parametros.Descricao;
            Configuracoes.TargetNS = parametros.TargetNS;
            Configuracoes.WebContentType = parametros.WebContentType;
            Configuracoes.UsaCertificadoDigital = parametros.UsaCertificadoDigital;
            // RequestURI is cleared; the route used for sending is kept in Rota instead.
            Configuracoes.RequestURI = null;
            Configuracoes.RequestURIProducao = parametros.RequestURIProducao;
            Configuracoes.RequestURIHomologacao = parametros.RequestURIHomologacao;
            Configuracoes.RequestURILoginHomologacao = parametros.RequestURILoginHomologacao;
            Configuracoes.RequestURILoginProducao = parametros.RequestURILoginProducao;
            Configuracoes.MetodoAPI = parametros.MetodoAPI;
            Configuracoes.DefinirNomeTagServico(nomeOperacao);
            Configuracoes.Definida = true;
            Rota = parametros.RequestURIProducao;
            // For Autenticar the operation's own route is the token endpoint; other operations use
            // the login URI from their parameters.
            emissor = Operacao == Servico.AACBSAutenticar ? Rota : parametros.RequestURILoginProducao;
            metodo = parametros.MetodoAPI;
        }

        /// <summary>
        /// Builds a separate Configuracao with fixed TipoDFe, CodigoUF, schema version and the
        /// current ambient, skips the base-folder lookup, and lets Load fill the rest for the named
        /// operation.
        /// </summary>
        private Configuracao CarregarConfiguracaoEmbutida(Servico servico, string operacao)
        {
            var parametros = new Configuracao
            {
                BuscarConfiguracaoPastaBase = false,
                TipoDFe = TipoDFe.AACBS,
                CodigoUF = 91,
                TipoAmbiente = Configuracoes.TipoAmbiente,
                Servico = servico,
                SchemaVersao = "1.00"
            };
            parametros.Load(operacao);
            return parametros;
        }

        private void ValidarDocumento(System.Xml.XmlDocument documento, bool oauth = false)
        {
            // A separate configuration keyed by Operacao (by Autenticar for a token reply) is used
            // so that validating a request or a reply leaves Configuracoes untouched.
            var configuracao = new Configuracao
            {
                TipoDFe = TipoDFe.AACBS,
                CodigoUF = 91,
                TipoAmbiente = Configuracoes.TipoAmbiente,
                Servico = oauth ? Servico.AACBSAutenticar : Operacao,
                SchemaVersao = "1.00"
            };
            // Only the validator's Validado flag decides; a failure raises ValidarXMLException
            // naming the operation.
            if (!new ValidarEstruturaXML().ValidarServico(documento, configuracao).Validado)
            {
                throw new Evvinor.Exceptions.ValidarXMLException($"AACBS {nomeOperacao}: XML incompatível com o contrato da operação.");
            }
        }

        /// <summary>
        /// Valida o documento já autorizado para o envio.
        /// </summary>
        protected override void XmlValidar() => ValidarDocumento(ConteudoXML);

        /// <summary>
        /// Content checks are intentionally empty; only the structural check in XmlValidar applies.
        /// </summary>
        protected override void XmlValidarConteudo() { }

        /// <summary>
        /// Executa o fluxo REST da operação.
        /// </summary>
        public override void Executar()
        {
            // Order matters: the previous reply is cleared, environment and initialization
            // rechecked, the request validated, the operation run, and its result validated before
            // anything is stored.
            LimparRetornoWS();
            ConferirAmbiente();
            if (Rota == null || ConteudoXML == null)
            {
                throw new System.InvalidOperationException("AACBS: inicialize o serviço com o XML de envio.");
            }
            XmlValidar();
            var retorno = ExecutarOperacao();
            var documento = GerarRetornoValidado(retorno);
            var resultado = Evvinor.Business.DFe.Utility.XMLUtility.ObterTextoXmlAACBS(documento);
            // The reply is stored only after validation succeeded, so a failed run leaves it empty
            // and LerResultado then yields an ErroLocal object.
            RetornoWSXML = documento;
            RetornoWSString = resultado;
        }

        /// <summary>
        /// Considera válido apenas o retorno que passa pelo mesmo contrato da resposta HTTP.
        /// </summary>
        private System.Xml.XmlDocument GerarRetornoValidado(Evvinor.Business.DFe.Xml.AACBS.RetornoAACBSBase retorno, bool oauth = false)
        {
            try
            {
                var documento = retorno.GerarXML();
                ValidarDocumento(documento, oauth);
                return documento;
            }
            catch (System.Exception)
            {
                // Any failure in generating or validating the reply, whatever its type, becomes a
                // contract error at path "$".
                throw ErroContrato("$", oauth);
            }
        }

        internal string RotaTiquete(string tiquete)
        {
            // EscapeDataString leaves "." and ".." unchanged, so these would act as path
            // navigation; they are rejected along with empty input.
            if (string.IsNullOrEmpty(tiquete) || tiquete == "." || tiquete == "..")
            {
                throw new System.InvalidOperationException("AACBS: tíquete incompatível com um único segmento de rota.");
            }
            try
            {
                // Fills the route placeholder with the escaped ticket, e.g. "a/b" becomes "a%2Fb",
                // so the ticket stays one path segment.
                return Rota.Replace("{tiqueteSolicitacao}", System.Uri.EscapeDataString(tiquete));
            }
            catch (System.UriFormatException)
            {
                throw new System.InvalidOperationException("AACBS: tíquete não representável na rota.");
            }
        }

        /// <summary>
        /// Tokens come from a cache keyed by endpoint, ambient, client id and secret, using the
        /// injected clock; the callback only runs when the cache needs a new token.
        /// </summary>
        internal Evvinor.Business.DFe.Xml.AACBS.RetAutenticar ObterAutenticacao()
        {
            ValidarDestinoHttps(emissor);
            var id = Configuracoes.ClientID;
            var segredo = Configuracoes.ClientSecret;
            return CacheAutenticacao.Obter(emissor, Configuracoes.TipoAmbiente, id, segredo, RelogioUtc, () =>
            {
                // Id and secret are URL-encoded before joining, e.g. id "a b" and secret "x" give
                // "a+b:x", which is then Base64-encoded for the Basic header.
                var credencial = System.Net.WebUtility.UrlEncode(id) + ":" + System.Net.WebUtility.UrlEncode(segredo);
                var autorizacao = "Basic " + System.Convert.ToBase64String(Utf8.GetBytes(credencial));
                using var conteudo = new System.Net.Http.FormUrlEncodedContent(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "client_credentials")
                });
                // Captured inside the reader callback so the exception below can report the token
                // request's status without touching HttpStatusCode.
                var httpAutenticacao = default(System.Net.HttpStatusCode);
                var retorno = (Evvinor.Business.DFe.Xml.AACBS.RetAutenticar)Enviar(metodoAutenticacao, emissor, conteudo, autorizacao, true,
                    (json, http) =>
                    {
                        httpAutenticacao = http;
                        return RespostaAACBS.Autenticacao(json, http);
                    });
                // The token reply is validated against the Autenticar contract; its validation
                // failure propagates out of the cache callback.
                GerarRetornoValidado(retorno, true);
                // A rejected login is reported to the availability session; only other operations
                // throw, while Autenticar returns the rejection as its own result.
                if (retorno.Error != null)
                {
                    Evvinor.Business.DFe.Utility.SessaoObservacaoDisponibilidade.InformarRejeicaoAutenticacao();
                    if (Operacao != Servico.AACBSAutenticar)
                    {
                        throw new AACBSAutenticacaoException(retorno.Error, httpAutenticacao);
                    }
                }
                return retorno;
            });
        }

        /// <summary>
        /// Sends a JSON body, or none when corpo is null, with a Bearer token; ler maps the parsed
        /// JSON and status to the operation's result type.
        /// </summary>
        internal Evvinor.Business.DFe.Xml.AACBS.RetornoAACBSBase EnviarFiscal(string uri, string corpo, System.Func<System.Text.Json.JsonElement, System.Net.HttpStatusCode, Evvinor.Business.DFe.Xml.AACBS.RetornoAACBSBase> ler)
        {
            ValidarDestinoHttps(uri);
            // A token already present in the configuration takes priority; the cache is consulted
            // only when it is null.
            var token = Configuracoes.AACBSToken;
            Evvinor.Business.DFe.Xml.AACBS.RetAutenticar autenticacao = null;
            if (token == null)
            {
                autenticacao = ObterAutenticacao();
                token = autenticacao?.AccessToken;
            }
            if (!RespostaAACBS.TokenValido(token))
            {
                throw new System.InvalidOperationException("AACBS: autenticação sem token Bearer utilizável.");
            }
            using var payload = corpo == null ? null : new System.Net.Http.StringContent(corpo, System.Text.Encoding.UTF8, "application/json");
            try
            {
                return Enviar(metodo, uri, payload, "Bearer " + token, false, ler);
            }
            finally
            {
                // After a 401 only a cached token is invalidated, so the next call fetches a fresh
                // one; a token given in the configuration is left alone.
                if (HttpStatusCode == System.Net.HttpStatusCode.Unauthorized && autenticacao != null)
                {
                    CacheAutenticacao.Invalidar(autenticacao);
                }
            }
        }

        internal Evvinor.Business.DFe.Xml.AACBS.RetornoAACBSBase Baixar(Evvinor.Business.DFe.Xml.AACBS.BaixarArquivoRetorno envio)
        {
            var expiracao = envio.UrlAssinadaExpiraEm;
            // The expiry is compared with the injected clock; no expiry given means no check.
            if (expiracao.HasValue && expiracao.Value <= RelogioUtc())
            {
                throw new System.InvalidOperationException("AACBS: a URL assinada está expirada.");
            }
            var uri = envio.UrlAssinada;
            // Searches for the first '/' or '?' after the first eight characters, taking that as
            // the start of path and query.
            var caminho = uri.IndexOfAny(new[] { '/', '?' }, "https://".Length);
            if (!System.Uri.TryCreate(uri, System.UriKind.Absolute, out var destino)
                || !string.Equals(destino.AbsoluteUri, uri, System.StringComparison.Ordinal)
                || caminho < 0
                || !string.Equals(destino.PathAndQuery, uri.Substring(caminho), System.StringComparison.Ordinal))
            {
                throw new System.InvalidOperationException("AACBS: o transporte não consegue preservar a URL assinada integralmente.");
            }
            // No Authorization header is sent, so Enviar skips its HTTPS check and the signed URL
            // alone grants access.
            return Enviar(metodo, envio.UrlAssinada, null, null, false, (objeto, http) => RespostaAACBS.Arquivo(objeto, http, envio));
        }

        private Evvinor.Business.DFe.Xml.AACBS.RetornoAACBSBase Enviar(string verbo, string uri,
            System.Net.Http.HttpContent conteudo, string autorizacao, bool oauth,
            System.Func<System.Text.Json.JsonElement, System.Net.HttpStatusCode, Evvinor.Business.DFe.Xml.AACBS.RetornoAACBSBase> ler)
        {
            // The HTTPS check applies only when credentials are attached.
            if (autorizacao != null)
            {
                ValidarDestinoHttps(uri);
            }
            // Redirects, cookies and automatic client certificate choice are off, and headers-read
            // mode lets LerCorpo stream the body under its own deadline.
            var requisicao = new Evvinor.Business.DFe.ConsumirServico.Contracts.TransportRequest
            {
                Method = verbo.ToUpperInvariant(),
                RequestUri = uri,
                HttpContent = conteudo,
                Timeout = Configuracoes.TimeOutWebServiceConnect,
                DisableAutomaticClientCertificateSelection = true,
                AllowAutoRedirect = false,
                UseCookies = false,
                ResponseHeadersRead = true,
                UseProxy = Configuracoes.HasProxy
            };
            try
            {
                // Any proxy setup failure is reported as a configuration error.
                if (requisicao.UseProxy)
                {
                    requisicao.Proxy = Evvinor.Business.DFe.Utility.Proxy.DefinirServidor(
                        Configuracoes.ProxyServer, Configuracoes.ProxyPort, Configuracoes.ProxyAutoDetect,
                        Configuracoes.ProxyUser, Configuracoes.ProxyPassword);
                }
            }
            catch (System.Exception)
            {
                throw new System.InvalidOperationException("AACBS: configuração de proxy inválida.");
            }
            if (autorizacao != null)
            {
                requisicao.Headers.Add("Authorization", autorizacao);
                requisicao.Headers.Add("Accept", "application/json");
            }

            Evvinor.Business.DFe.Utility.SessaoObservacaoDisponibilidade.InformarTransporte(uri, "REST", oauth ? "Autenticacao" : "Servico");
            // Started before sending, so the body read gets only what remains of the same timeout.
            var tempo = System.Diagnostics.Stopwatch.StartNew();
            Evvinor.Business.DFe.ConsumirServico.Contracts.TransportResponse resposta;
            try
            {
                resposta = Evvinor.Business.DFe.ConsumirServico.Transport.ApiTransportExecutorFactory.Create().Execute(requisicao);
            }
            catch (System.Exception falhaTransporte)
            {
                Evvinor.Business.DFe.Utility.SessaoObservacaoDisponibilidade.InformarFalhaAuxiliar(falhaTransporte);
                var operacaoLabel = oauth ? "Autenticar" : nomeOperacao;
                // A timeout, or a cancellation wrapping one, becomes TimeoutException; other
                // cancellations stay cancellations; every other transport failure becomes
                // HttpRequestException.
                if (falhaTransporte is System.TimeoutException || falhaTransporte is System.OperationCanceledException && falhaTransporte.InnerException is System.TimeoutException)
                {
                    throw new System.TimeoutException($"AACBS {operacaoLabel}: tempo limite na comunicação.");
                }
                if (falhaTransporte is System.OperationCanceledException)
                {
                    throw new System.OperationCanceledException($"AACBS {operacaoLabel}: comunicação cancelada.");
                }
                throw new System.Net.Http.HttpRequestException($"AACBS {operacaoLabel}: falha de transporte.");
            }
            using (resposta)
            {
                // Status comes from the HTTP message, else from the transport; zero means no
                // response at all.
                var http = resposta?.HttpResponseMessage?.StatusCode ?? resposta?.StatusCode ?? default(System.Net.HttpStatusCode);
                if (http == default(System.Net.HttpStatusCode))
                {
                    throw new System.Net.Http.HttpRequestException("AACBS: transporte sem resposta HTTP.");
                }
                // A token request made for another operation does not overwrite HttpStatusCode, so
                // it keeps the status of the operation's own call.
                if (!oauth || Operacao == Servico.AACBSAutenticar)
                {
                    HttpStatusCode = http;
                }
                Evvinor.Business.DFe.Utility.SessaoObservacaoDisponibilidade.InformarRespostaHttp(http);
                try
                {
                    // Remaining budget, e.g. timeout 30000 ms with 12000 elapsed leaves 18000 ms
                    // to read the body.
                    using var json = System.Text.Json.JsonDocument.Parse(LerCorpo(resposta, requisicao.Timeout - tempo.ElapsedMilliseconds));
                    // Duplicate-key rejection is skipped only for BaixarArquivoRetorno.
                    if (Operacao != Servico.AACBSBaixarArquivoRetorno)
                    {
                        RejeitarChavesDuplicadas(json.RootElement);
                    }
                    return ler(json.RootElement, http);
                }
                catch (CampoInvalidoException erro)
                {
                    throw ErroContrato(erro.Caminho, oauth);
                }
                catch (System.OperationCanceledException)
                {
                    throw new System.TimeoutException("AACBS: tempo limite durante a leitura da resposta.");
                }
                catch (System.IO.IOException)
                {
                    // Also covers a body shorter or longer than its Content-Length.
                    throw new System.Net.Http.HttpRequestException("AACBS: leitura da resposta interrompida.");
                }
                catch (System.Exception)
                {
                    // Anything else, including malformed JSON or invalid UTF-8, is a contract
                    // error at "$".
                    throw ErroContrato("$", oauth);
                }
            }
        }

        /// <summary>
        /// Walks the whole tree; names are compared ordinally, so "a" and "A" differ, while
        /// {"a":1,"a":2} at any depth raises a contract error at "$".
        /// </summary>
        private static void RejeitarChavesDuplicadas(System.Text.Json.JsonElement elemento)
        {
            switch (elemento.ValueKind)
            {
                case System.Text.Json.JsonValueKind.Object:
                    var chaves = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
                    foreach (var propriedade in elemento.EnumerateObject())
                    {
                        if (!chaves.Add(propriedade.Name)) { throw new CampoInvalidoException("$"); }
                        RejeitarChavesDuplicadas(propriedade.Value);
                    }
                    break;
                case System.Text.Json.JsonValueKind.Array:
                    foreach (var item in elemento.EnumerateArray())
                    {
                        RejeitarChavesDuplicadas(item);
                    }
                    break;
            }
        }

        private static void ValidarDestinoHttps(string uri)
        {
            if (!System.Uri.TryCreate(uri, System.UriKind.Absolute, out var destino)
                || destino.Scheme != System.Uri.UriSchemeHttps
                || destino.GetLeftPart(System.UriPartial.Authority).IndexOf('@') >= 0
                || destino.Fragment.Length != 0)
            {
                throw new System.InvalidOperationException("AACBS: destino de requisição autenticada inválido.");
            }
        }

        private static string LerCorpo(Evvinor.Business.DFe.ConsumirServico.Contracts.TransportResponse resposta, long restante)
        {
            // A spent budget becomes OperationCanceledException, which Enviar reports as a read
            // timeout.
            if (restante <= 0)
            {
                throw new System.OperationCanceledException();
            }
            // Prefers the HTTP content stream, then the transport stream; with neither, falls back
            // to the text content or an empty string.
            var stream = resposta.HttpResponseMessage?.Content?.ReadAsStreamAsync().GetAwaiter().GetResult()
                ?? resposta.ContentStream;
            if (stream == null)
            {
                return resposta.Content ?? string.Empty;
            }
            using var cancelamento = new System.Threading.CancellationTokenSource((int)restante);
            // When the deadline fires the stream is disposed, ending reads that would otherwise
            // block past it.
            using var _ = cancelamento.Token.Register(stream.Dispose);
            try
            {
                using var buffer = new System.IO.MemoryStream();
                var chunk = new byte[81920];
                int lidos;
                while ((lidos = stream.ReadAsync(chunk, 0, chunk.Length, cancelamento.Token).GetAwaiter().GetResult()) > 0)
                {
                    buffer.Write(chunk, 0, lidos);
                }
                // A read ended by disposal can return zero, so cancellation is checked again
                // before the body is treated as complete.
                cancelamento.Token.ThrowIfCancellationRequested();
                var tamanho = resposta.HttpResponseMessage?.Content?.Headers.ContentLength;
                // A declared length that differs from the bytes read means the body was cut or
                // padded.
                if (tamanho.HasValue && buffer.Length != tamanho.Value)
                {
                    throw new System.IO.IOException("AACBS: resposta incompleta.");
                }
                return Utf8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
            }
            catch (System.Exception) when (cancelamento.IsCancellationRequested)
            {
                // Once the deadline has fired, any failure, such as a disposed-stream error, is
                // reported as cancellation.
                throw new System.OperationCanceledException();
            }
        }

        /// <summary>
        /// Mantém diagnóstico estável da operação sem ecoar o conteúdo remoto.
        /// </summary>
        private System.FormatException ErroContrato(string caminho, bool oauth = false)
            => new System.FormatException($"AACBS {(oauth ? "Autenticar" : nomeOperacao) + (Operacao == Servico.AACBSBaixarArquivoRetorno ? " (" + LerEnvio<Evvinor.Business.DFe.Xml.AACBS.BaixarArquivoRetorno>().TipoConsulta.ToString().ToUpperInvariant() + ")" : string.Empty)}: resposta incompatível com o contrato em {caminho}.");

        /// <summary>
        /// Grava o XML de distribuição na pasta informada.
        /// </summary>
        public override void GravarXmlDistribuicao(string pasta, string nomeArquivo, string conteudoXML)
            => System.IO.File.WriteAllText(System.IO.Path.Combine(pasta, nomeArquivo), conteudoXML, new System.Text.UTF8Encoding(false));
    }
}
