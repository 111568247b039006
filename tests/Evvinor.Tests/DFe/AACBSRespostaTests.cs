/*
 * Tests the RespostaAACBS readers, which turn a JSON body plus its HTTP status into result
 * objects, and the local checks on tickets, signed URLs and the token cache. A body that breaks
 * the contract for its status throws CampoInvalidoException. Its Caminho names the failing field
 * as a JSON path such as $.ni, using [] for any array element and $ for the body as a whole.
 */
using System;
using System.Net;
using System.Text.Json;
using Evvinor.Business.DFe.Servicos;
using Evvinor.Business.DFe.Servicos.AACBS;
using Evvinor.Business.DFe.Xml.AACBS;
using Xunit;
using Svc = Evvinor.Business.DFe.Servicos.AACBS;
using XmlAACBS = Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Tests.DFe
{
    /// <summary>
    /// Contrato das respostas JSON (RespostaAACBS), tíquete, URL assinada e cache de token.
    /// </summary>
    public class AACBSRespostaTests
    {
        /// <summary>
        /// Every single quote becomes a double quote before parsing, so test values cannot contain
        /// single quotes. The JsonDocument is disposed once the reader returns, so a reader has to
        /// copy what it needs out of the element. Status defaults to 200 OK.
        /// </summary>
        private static T Ler<T>(Func<JsonElement, HttpStatusCode, T> ler, string json, HttpStatusCode status = HttpStatusCode.OK)
        {
            using (var documento = JsonDocument.Parse(json.Replace('\'', '"')))
            {
                return ler(documento.RootElement, status);
            }
        }

        /// <summary>
        /// Asserts that reading throws and returns only the failing path, so tests compare paths
        /// rather than messages.
        /// </summary>
        private static string Recusa<T>(Func<JsonElement, HttpStatusCode, T> ler, string json, HttpStatusCode status = HttpStatusCode.OK)
            => Assert.Throws<CampoInvalidoException>(() => Ler(ler, json, status)).Caminho;

        [Fact]
        public void Autenticacao_TokenOuErroOAuth()
        {
            // A lower-case token_type is accepted, and an unknown member such as outro is ignored
            // in a successful token body.
            var token = Ler(RespostaAACBS.Autenticacao, "{'access_token':'a.b-c=','token_type':'bearer','expires_in':3600,'outro':1}");
            Assert.Equal("a.b-c=", token.AccessToken);
            Assert.Equal(3600, token.ExpiresIn);
            Assert.Equal("invalid_client", Ler(RespostaAACBS.Autenticacao, "{'error':'invalid_client'}", HttpStatusCode.Unauthorized).Error);
            // The error body is refused under 200 at $.error, and under 400 an error body may not
            // carry unknown members, unlike the success body above.
            Assert.Equal("$.error", Recusa(RespostaAACBS.Autenticacao, "{'error':'invalid_client'}"));
            Assert.Equal("$.outro", Recusa(RespostaAACBS.Autenticacao, "{'error':'invalid_client','outro':1}", HttpStatusCode.BadRequest));
            // The space makes "a b" fail where "a.b-c=" passed. token_type is required, and
            // expires_in must be a JSON number, so the string '60' fails.
            Assert.Equal("$.access_token", Recusa(RespostaAACBS.Autenticacao, "{'access_token':'a b','token_type':'Bearer'}"));
            Assert.Equal("$.token_type", Recusa(RespostaAACBS.Autenticacao, "{'access_token':'a'}"));
            Assert.Equal("$.expires_in", Recusa(RespostaAACBS.Autenticacao, "{'access_token':'a','token_type':'Bearer','expires_in':'60'}"));
        }

        [Fact]
        public void AberturaSituacaoELink_ContratoRestrito()
        {
            // The ticket is read only under 201 Created; the same body under 200 is refused at $
            // as a whole. Extra members are refused, and tEASegundos is required and must be a
            // number.
            var abertura = Ler(RespostaAACBS.Abertura, "{'tiqueteSolicitacao':'t-1','tEASegundos':30}", HttpStatusCode.Created);
            Assert.Equal("t-1", abertura.TiqueteSolicitacao);
            Assert.Equal(30, abertura.TEASegundos);
            Assert.Equal("E1", Ler(RespostaAACBS.Abertura, "{'codigoErro':'E1','mensagemErro':'m'}", HttpStatusCode.BadRequest).CodigoErro);
            Assert.Equal("$", Recusa(RespostaAACBS.Abertura, "{'tiqueteSolicitacao':'t-1','tEASegundos':30}"));
            Assert.Equal("$.extra", Recusa(RespostaAACBS.Abertura, "{'tiqueteSolicitacao':'t','tEASegundos':1,'extra':0}", HttpStatusCode.Created));
            Assert.Equal("$.tEASegundos", Recusa(RespostaAACBS.Abertura, "{'tiqueteSolicitacao':'t'}", HttpStatusCode.Created));
            Assert.Equal("$.tEASegundos", Recusa(RespostaAACBS.Abertura, "{'tiqueteSolicitacao':'t','tEASegundos':'30'}", HttpStatusCode.Created));

            // Allowed fields depend on both situation and status. EXPIRADA under 404 may carry an
            // error code, but CONCLUIDA is refused under 404, and under 200 it may not carry
            // codigoErro.
            Assert.Equal(SituacaoSolicitacaoAACBS.EmProcessamento, Ler(RespostaAACBS.Situacao, "{'situacao':'EM_PROCESSAMENTO'}").Situacao);
            var expirada = Ler(RespostaAACBS.Situacao, "{'situacao':'EXPIRADA','codigoErro':'E','mensagemErro':'m'}", HttpStatusCode.NotFound);
            Assert.Equal(SituacaoSolicitacaoAACBS.Expirada, expirada.Situacao);
            Assert.Equal("$.situacao", Recusa(RespostaAACBS.Situacao, "{'situacao':'CONCLUIDA'}", HttpStatusCode.NotFound));
            Assert.Equal("$.codigoErro", Recusa(RespostaAACBS.Situacao, "{'situacao':'CONCLUIDA','codigoErro':'E'}"));

            // urlAssinada must use https, so http is refused. urlAssinadaExpiraEm must be an
            // instant with an offset, so "2025-01-01 00:00" is refused.
            var link = Ler(RespostaAACBS.Link, "{'urlAssinada':'https://h/a?s=1','urlAssinadaExpiraEm':'2025-01-01T00:00:00Z'}");
            Assert.Equal(new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero), link.UrlAssinadaExpiraEm);
            Assert.Equal("$.urlAssinada", Recusa(RespostaAACBS.Link, "{'urlAssinada':'http://h/a'}"));
            Assert.Equal("$.urlAssinadaExpiraEm", Recusa(RespostaAACBS.Link, "{'urlAssinada':'https://h/a','urlAssinadaExpiraEm':'2025-01-01 00:00'}"));
        }

        [Fact]
        public void Arquivo_CabecalhoEApuracao()
        {
            // The file is checked against this request. The body's ticket and ni must match
            // TiqueteSolicitacao and Cnpj, and TipoConsulta chooses which file shape is read.
            var envio = new XmlAACBS.BaixarArquivoRetorno { TipoConsulta = TipoConsultaAACBS.Debitos, Cnpj = "12345678", TiqueteSolicitacao = "t-1" };
            // saldoDevedor is written as 1.05e1 and read as 10.5, so exponent notation is
            // accepted.
            const string debito = "{'origem':0,'documento':55,'chave':'k','emissao':'2025-01-02T10:00:00-03:00','registro':'2025-01-02T10:00:00-03:00','atualizacao':'2025-01-03T10:00:00Z','cbs':{'apurado':10.5,'saldoDevedor':1.05e1}}";
            // Builds a body with one apuracao entry whose debitos array holds item; passing ""
            // gives an empty array.
            string Arquivo(string tiquete, string ni, string item) => "{'tiqueteSolicitacao':'" + tiquete + "','ni':'" + ni + "','niConsumidor':'12345678000199','geradoEm':'2025-01-04T00:00:00Z','apuracao':[{'pa':'01/2025','debitos':[" + item + "]}]}";
            Func<JsonElement, HttpStatusCode, RetBaixarArquivoRetorno> ler = (json, http) => RespostaAACBS.Arquivo(json, http, envio);

            var arquivo = Ler(ler, Arquivo("t-1", "12345678000199", debito)).ArquivoDebitos;
            Assert.Equal(10.5m, arquivo.Apuracao[0].Debitos[0].Cbs.SaldoDevedor);
            // A ticket other than the request's t-1 is refused.
            Assert.Equal("$.tiqueteSolicitacao", Recusa(ler, Arquivo("t-2", "12345678000199", debito)));
            // For Debitos, ni passes both as 12345678 alone and as the 14-digit value beginning
            // with it. A value beginning with other digits is refused.
            Assert.Equal("$.ni", Recusa(ler, Arquivo("t-1", "99345678000199", debito)));
            // An empty debitos array is refused, and the path marks the element with [] rather
            // than an index.
            Assert.Equal("$.apuracao[].debitos", Recusa(ler, Arquivo("t-1", "12345678", "")));
            // 10.555 has three decimal places and is refused at cbs.apurado. The Replace only
            // touches apurado because saldoDevedor is written as 1.05e1.
            Assert.Equal("$.apuracao[].debitos[].cbs.apurado", Recusa(ler, Arquivo("t-1", "12345678", debito.Replace("10.5", "10.555"))));
            Assert.Equal("$.apuracao[].debitos[].origem", Recusa(ler, Arquivo("t-1", "12345678", debito.Replace("'origem':0", "'origem':1"))));
            // A body that is otherwise correct is refused at $ under 202 Accepted.
            Assert.Equal("$", Recusa(ler, Arquivo("t-1", "12345678", debito), HttpStatusCode.Accepted));

            // Pagamentos: o NI tem de ser exatamente o CNPJ base.
            envio.TipoConsulta = TipoConsultaAACBS.Pagamentos;
            // Unlike Debitos, the 14-digit value beginning with the request's Cnpj is refused
            // here.
            Assert.Equal("$.ni", Recusa(ler, "{'tiqueteSolicitacao':'t-1','ni':'12345678000199','niConsumidor':'12345678901','geradoEm':'2025-01-04T00:00:00Z','apuracao':[]}"));
        }

        [Fact]
        public void Darf_GeradoOuRecusado()
        {
            // Amounts are read as decimals, so the total 103 compares equal to 103m.
            var gerado = Ler(RespostaAACBS.DarfContribuinte, "{'cdRetorno':'DARF_GERADO','darf':{'chavePIX':'p','codigoBarras':'8','linkDarfPDF':'https://h/d.pdf'},'informacoesPagamento':{'dataVencimento':'2025-02-20','valorDarfPrincipal':100,'valorDarfMulta':2,'valorDarfJuros':1,'valorDarfTotal':103}}");
            Assert.Equal(103m, gerado.InformacoesPagamento.ValorDarfTotal);
            // A 400 refusal must list dadosInvalidos. DARF_GERADO is refused under 400, and a
            // generated DARF under 200 without informacoesPagamento.dataVencimento is refused at
            // that path.
            var recusado = Ler(RespostaAACBS.DarfAdquirente, "{'cdRetorno':'DADOS_DE_ENTRADA_INVALIDOS','mensagem':'m','dadosInvalidos':['chaveDFE']}", HttpStatusCode.BadRequest);
            Assert.Equal(new[] { "chaveDFE" }, recusado.DadosInvalidos);
            Assert.Equal("$.dadosInvalidos", Recusa(RespostaAACBS.DarfAdquirente, "{'cdRetorno':'DADOS_DE_ENTRADA_INVALIDOS','mensagem':'m'}", HttpStatusCode.BadRequest));
            Assert.Equal("$.cdRetorno", Recusa(RespostaAACBS.DarfAdquirente, "{'cdRetorno':'DARF_GERADO'}", HttpStatusCode.BadRequest));
            Assert.Equal("$.informacoesPagamento.dataVencimento", Recusa(RespostaAACBS.DarfAdquirente, "{'cdRetorno':'DARF_GERADO','darf':{'chavePIX':'p','codigoBarras':'8','linkDarfPDF':'https://h/d.pdf'},'informacoesPagamento':{'valorDarfPrincipal':1,'valorDarfTotal':1}}"));
        }

        [Fact]
        public void TiqueteEUrlAssinada_RecusadosAntesDoEnvio()
        {
            var cfg = AACBSRegrasTests.Producao();
            cfg.AACBSToken = "token";
            var situacao = new Svc.ConsultarSituacaoSolicitacao(new XmlAACBS.ConsultarSituacaoSolicitacao { TiqueteSolicitacao = ".." }, cfg);
            // Executar refuses the ticket ".." with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(situacao.Executar);
            // RotaTiquete percent-encodes the ticket as a single path segment. "a/b?" becomes
            // a%2Fb%3F, so neither a slash nor a question mark can change the route.
            Assert.EndsWith("/solicitacoes/a%2Fb%3F/situacao", situacao.RotaTiquete("a/b?"));

            var agora = DateTimeOffset.UtcNow;
            var envio = new XmlAACBS.BaixarArquivoRetorno { TipoConsulta = TipoConsultaAACBS.Debitos, Cnpj = "12345678", TiqueteSolicitacao = "t", UrlAssinada = "https://localhost:9/a?s=1", UrlAssinadaExpiraEm = agora };
            // RelogioUtc replaces the clock. With the clock exactly at UrlAssinadaExpiraEm the URL
            // already counts as expired, so the expiry instant itself is excluded.
            var baixar = new Svc.BaixarArquivoRetorno(envio, cfg) { RelogioUtc = () => agora };
            Assert.Contains("expirada", Assert.Throws<InvalidOperationException>(baixar.Executar).Message);
            envio.UrlAssinadaExpiraEm = null;
            // With no expiry set, a signed URL whose path holds a .. segment is still refused.
            envio.UrlAssinada = "https://localhost:9/a/../b";
            Assert.Contains("preservar", Assert.Throws<InvalidOperationException>(new Svc.BaixarArquivoRetorno(envio, cfg).Executar).Message);
        }

        [Fact]
        public void CacheAutenticacao_PrazoELimitePorHora()
        {
            // A new Guid makes the issuer unique to this run, so the counts below start from
            // nothing for it.
            var emissor = "https://emissor/" + Guid.NewGuid();
            var agora = new DateTimeOffset(2025, 1, 1, 10, 0, 0, TimeSpan.Zero);
            var emitidos = 0;
            // The factory counts its calls and names tokens t1, t2, t3 in order, so each assertion
            // shows whether Obter reused or issued a token. The clock lambda reads agora, so
            // moving agora moves the cache's clock.
            RetAutenticar Obter() => CacheAutenticacao.Obter(emissor, TipoAmbiente.Producao, "id", "segredo", () => agora, () =>
            {
                emitidos++;
                return new RetAutenticar { AccessToken = "t" + emitidos, TokenType = "Bearer", ExpiresIn = 100 };
            });

            var primeiro = Obter();
            agora = agora.AddSeconds(49);
            Assert.Same(primeiro, Obter());
            // 100 s de validade valem 50 s: vencido, emite de novo (segunda tentativa na hora).
            agora = agora.AddSeconds(1);
            Assert.Equal("t2", Obter().AccessToken);
            agora = agora.AddSeconds(50);
            // Trace: t1 is issued at start and reused at +49 s. t2 is issued at +50 s, when half
            // of the 100 s has passed. At +100 s t2 is due too, and a third issue within the hour
            // throws InvalidOperationException mentioning the limit.
            Assert.Contains("limite", Assert.Throws<InvalidOperationException>(() => Obter()).Message);
            // Uma hora depois da primeira tentativa, a vaga volta.
            agora = new DateTimeOffset(2025, 1, 1, 11, 0, 0, TimeSpan.Zero);
            // Exactly one hour after t1 was issued, t3 is issued even though t2's attempt was
            // later, so the hour counts from the first attempt and its end is included.
            Assert.Equal("t3", Obter().AccessToken);
            // A null client secret throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => CacheAutenticacao.Obter(emissor, TipoAmbiente.Producao, "id", null, () => agora, () => null));
        }
    }
}
