// Stand-in do web service AACBS da administração tributária, que os serviços de 005
// (Evvinor.Business.DFe.Servicos.AACBS) chamam por REST/JSON sobre HTTPS com token OAuth2
// (client credentials). O serviço real não está disponível aqui: este programa atende em
// 127.0.0.1 com TLS (certificado de stubs/aacbs/certificado.sh) só as rotas da configuração
// embutida de 005, e calcula as respostas das requisições e do arquivo dados.json.
//
// Uso: mono AACBS.Stub.exe [--porta N] [--dados dados.json] [--certificado aacbs.pfx]
// Porta 0 (padrão): uma porta livre. Escreve "https://127.0.0.1:porta" quando já atende.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AACBS.Stub
{
    internal static class Program
    {
        private sealed class Solicitacao
        {
            internal string Tipo;
            internal string Cnpj;
            internal int Consultas;
        }

        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private static readonly ConcurrentDictionary<string, bool> Tokens = new ConcurrentDictionary<string, bool>();
        private static readonly ConcurrentDictionary<string, Solicitacao> Solicitacoes = new ConcurrentDictionary<string, Solicitacao>();
        private static readonly byte[] ChaveAssinatura = new byte[32];
        private static JObject dados;
        private static string origem;
        private static long numeroDarf;

        private static void Main(string[] args)
        {
            string Argumento(string nome, string padrao)
            {
                var i = Array.IndexOf(args, nome);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : padrao;
            }
            var pasta = AppDomain.CurrentDomain.BaseDirectory;
            using (var leitor = new JsonTextReader(File.OpenText(Argumento("--dados", Path.Combine(pasta, "dados.json")))) { FloatParseHandling = FloatParseHandling.Decimal, DateParseHandling = DateParseHandling.None })
            {
                dados = JObject.Load(leitor);
            }
            var certificado = new X509Certificate2(Argumento("--certificado",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "evvinor-aacbs", "aacbs.pfx")), "");
            using (var aleatorio = RandomNumberGenerator.Create())
            {
                aleatorio.GetBytes(ChaveAssinatura);
            }
            var ouvinte = new TcpListener(IPAddress.Loopback, int.Parse(Argumento("--porta", "0"), CultureInfo.InvariantCulture));
            ouvinte.Start();
            origem = "https://127.0.0.1:" + ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            Console.WriteLine(origem);
            Console.Out.Flush();
            while (true)
            {
                var cliente = ouvinte.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Atender(cliente, certificado));
            }
        }

        /// <summary>
        /// Uma requisição HTTP/1.1 por conexão: lê cabeçalho e corpo (Content-Length), responde
        /// JSON em UTF-8 com o tamanho exato e fecha.
        /// </summary>
        private static void Atender(TcpClient cliente, X509Certificate2 certificado)
        {
            try
            {
                // Each connection carries one request and is then closed, and a body is read only
                // by its Content-Length, so a request sent with chunked transfer encoding arrives
                // here with an empty body, which an HTTP/1.1 server is expected to decode.
                using (cliente)
                using (var ssl = new SslStream(cliente.GetStream()))
                {
                    ssl.AuthenticateAsServer(certificado, false, SslProtocols.Tls12, false);
                    var cabecalho = new StringBuilder();
                    while (!cabecalho.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
                    {
                        var b = ssl.ReadByte();
                        if (b < 0) { return; }
                        cabecalho.Append((char)b);
                    }
                    var linhas = cabecalho.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    var inicio = linhas[0].Split(' ');
                    var campos = linhas.Skip(1).Select(l => l.Split(new[] { ':' }, 2))
                        .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
                    var corpo = new byte[campos.TryGetValue("Content-Length", out var tamanho) ? int.Parse(tamanho, CultureInfo.InvariantCulture) : 0];
                    for (var lidos = 0; lidos < corpo.Length;)
                    {
                        var n = ssl.Read(corpo, lidos, corpo.Length - lidos);
                        if (n <= 0) { return; }
                        lidos += n;
                    }
                    campos.TryGetValue("Authorization", out var autorizacao);
                    var (status, resposta) = Responder(inicio[0], inicio[1], autorizacao, Utf8.GetString(corpo));
                    var conteudo = Utf8.GetBytes(resposta.ToString(Formatting.None));
                    var saida = Encoding.ASCII.GetBytes($"HTTP/1.1 {(int)status} {status}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {conteudo.Length}\r\nConnection: close\r\n\r\n");
                    ssl.Write(saida, 0, saida.Length);
                    ssl.Write(conteudo, 0, conteudo.Length);
                    ssl.Flush();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("AACBS stand-in: " + e.GetType().Name + ": " + e.Message);
            }
        }

        private static (HttpStatusCode, JToken) Responder(string metodo, string alvo, string autorizacao, string corpo)
        {
            var caminho = alvo.Split('?')[0];
            if (metodo == "POST" && caminho == "/token")
            {
                return EmitirToken(autorizacao, corpo);
            }
            Match rota;
            if (metodo == "GET" && (rota = Regex.Match(caminho, "^/arquivos/([^/]+)$")).Success)
            {
                return Arquivo(Uri.UnescapeDataString(rota.Groups[1].Value), alvo);
            }
            var autorizado = autorizacao != null && autorizacao.StartsWith("Bearer ", StringComparison.Ordinal) && Tokens.ContainsKey(autorizacao.Substring(7));
            if (metodo == "POST" && (rota = Regex.Match(caminho, "^/solicitacoes/(debitos|creditos|pagamentos|recolhimentos)/([^/]*)$")).Success)
            {
                return autorizado ? Abrir(rota.Groups[1].Value, Uri.UnescapeDataString(rota.Groups[2].Value), corpo) : NaoAutorizado();
            }
            if (metodo == "GET" && (rota = Regex.Match(caminho, "^/solicitacoes/([^/]+)/(situacao|link)$")).Success)
            {
                var situacao = rota.Groups[2].Value == "situacao";
                if (!autorizado)
                {
                    return NaoAutorizado(situacao);
                }
                var tiquete = Uri.UnescapeDataString(rota.Groups[1].Value);
                return situacao ? Situacao(tiquete) : Link(tiquete);
            }
            if (metodo == "POST" && (rota = Regex.Match(caminho, "^/darf/(adquirente|contribuinte)/([^/]*)$")).Success)
            {
                if (!autorizado)
                {
                    return NaoAutorizado();
                }
                var cnpj = Uri.UnescapeDataString(rota.Groups[2].Value);
                return rota.Groups[1].Value == "adquirente" ? DarfAdquirente(cnpj, corpo) : DarfContribuinte(cnpj, corpo);
            }
            return (HttpStatusCode.NotFound, Erro("ROTA_NAO_ENCONTRADA", "Rota não atendida."));
        }

        private static JObject Erro(string codigo, string mensagem) => new JObject { ["codigoErro"] = codigo, ["mensagemErro"] = mensagem };

        private static (HttpStatusCode, JToken) NaoAutorizado(bool situacao = false)
        {
            var erro = Erro("TOKEN_INVALIDO", "Token de acesso ausente ou inválido.");
            if (situacao)
            {
                erro.AddFirst(new JProperty("situacao", "ERRO"));
            }
            return (HttpStatusCode.Unauthorized, erro);
        }

        /// <summary>
        /// OAuth2 client credentials: Basic com id e segredo (form-encoded) de um cliente dos
        /// dados, e grant_type=client_credentials no corpo.
        /// </summary>
        private static (HttpStatusCode, JToken) EmitirToken(string autorizacao, string corpo)
        {
            var formulario = corpo.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            if (!formulario.TryGetValue("grant_type", out var concessao) || concessao != "client_credentials")
            {
                return (HttpStatusCode.BadRequest, new JObject { ["error"] = "unsupported_grant_type" });
            }
            string[] credencial = null;
            try
            {
                if (autorizacao != null && autorizacao.StartsWith("Basic ", StringComparison.Ordinal))
                {
                    credencial = Utf8.GetString(Convert.FromBase64String(autorizacao.Substring(6))).Split(new[] { ':' }, 2).Select(WebUtility.UrlDecode).ToArray();
                }
            }
            catch (FormatException)
            {
            }
            if (credencial?.Length != 2 || !dados["clientes"].Any(c => (string)c["id"] == credencial[0] && (string)c["segredo"] == credencial[1]))
            {
                return (HttpStatusCode.Unauthorized, new JObject { ["error"] = "invalid_client", ["error_description"] = "Cliente não reconhecido." });
            }
            var bytes = new byte[32];
            using (var aleatorio = RandomNumberGenerator.Create())
            {
                aleatorio.GetBytes(bytes);
            }
            var token = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // The token is stored with no lifetime, so it stays accepted until the process ends
            // even though the response below advertises expires_in of 3600 seconds.
            Tokens[token] = true;
            return (HttpStatusCode.OK, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600, ["scope"] = "aacbs" });
        }

        private static bool Cnpj(string cnpj) => (cnpj.Length == 8 || cnpj.Length == 14) && cnpj.All(c => c >= '0' && c <= '9');

        private static JObject Contribuinte(string cnpj) => Cnpj(cnpj) ? (JObject)dados["contribuintes"][cnpj.Substring(0, 8)] : null;

        /// <summary>
        /// Abre a solicitação do arquivo de um tipo para um CNPJ dos dados e dá o tíquete.
        /// </summary>
        private static (HttpStatusCode, JToken) Abrir(string tipo, string cnpj, string corpo)
        {
            if (!Cnpj(cnpj))
            {
                return (HttpStatusCode.BadRequest, Erro("CNPJ_INVALIDO", "O CNPJ deve ter 8 ou 14 dígitos."));
            }
            if (!(TentarLer(corpo) is JObject envio) || envio["urlRetorno"]?.Type != JTokenType.String)
            {
                return (HttpStatusCode.BadRequest, Erro("REQUISICAO_INVALIDA", "Informe urlRetorno."));
            }
            if (Contribuinte(cnpj) == null)
            {
                return (HttpStatusCode.NotFound, Erro("CNPJ_NAO_ENCONTRADO", "CNPJ sem apuração."));
            }
            var tiquete = Guid.NewGuid().ToString();
            Solicitacoes[tiquete] = new Solicitacao { Tipo = tipo, Cnpj = cnpj };
            return (HttpStatusCode.Created, new JObject { ["tiqueteSolicitacao"] = tiquete, ["tEASegundos"] = 2 });
        }

        /// <summary>
        /// A primeira consulta encontra a solicitação em processamento; a partir da segunda, concluída.
        /// </summary>
        private static (HttpStatusCode, JToken) Situacao(string tiquete)
        {
            if (!Solicitacoes.TryGetValue(tiquete, out var solicitacao))
            {
                var erro = Erro("TIQUETE_NAO_ENCONTRADO", "Tíquete não encontrado.");
                erro.AddFirst(new JProperty("situacao", "ERRO"));
                return (HttpStatusCode.NotFound, erro);
            }
            var consultas = Interlocked.Increment(ref solicitacao.Consultas);
            return (HttpStatusCode.OK, new JObject { ["situacao"] = consultas < 2 ? "EM_PROCESSAMENTO" : "CONCLUIDA" });
        }

        private static string Assinar(string tiquete, string expira)
        {
            using (var hmac = new HMACSHA256(ChaveAssinatura))
            {
                return string.Concat(hmac.ComputeHash(Utf8.GetBytes(tiquete + "|" + expira)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Link assinado (HMAC do tíquete e da expiração) do arquivo de uma solicitação concluída.
        /// </summary>
        private static (HttpStatusCode, JToken) Link(string tiquete)
        {
            if (!Solicitacoes.TryGetValue(tiquete, out var solicitacao))
            {
                return (HttpStatusCode.NotFound, Erro("TIQUETE_NAO_ENCONTRADO", "Tíquete não encontrado."));
            }
            if (solicitacao.Consultas < 2)
            {
                return (HttpStatusCode.Conflict, Erro("SOLICITACAO_NAO_CONCLUIDA", "A solicitação ainda não foi concluída."));
            }
            var expira = DateTimeOffset.UtcNow.AddSeconds((int)dados["validadeLinkSegundos"]);
            var segundos = expira.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            return (HttpStatusCode.OK, new JObject
            {
                ["urlAssinada"] = $"{origem}/arquivos/{tiquete}?expira={segundos}&assinatura={Assinar(tiquete, segundos)}",
                ["urlAssinadaExpiraEm"] = DateTimeOffset.FromUnixTimeSeconds(long.Parse(segundos, CultureInfo.InvariantCulture)).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)
            });
        }

        /// <summary>
        /// O arquivo do tipo da solicitação, com a apuração do CNPJ nos dados. Assinatura errada ou
        /// link vencido: 403.
        /// </summary>
        private static (HttpStatusCode, JToken) Arquivo(string tiquete, string alvo)
        {
            var consulta = alvo.Contains("?") ? alvo.Substring(alvo.IndexOf('?') + 1).Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]) : null;
            if (consulta == null || !consulta.TryGetValue("expira", out var expira) || !consulta.TryGetValue("assinatura", out var assinatura)
                || assinatura != Assinar(tiquete, expira) || !Solicitacoes.TryGetValue(tiquete, out var solicitacao))
            {
                return (HttpStatusCode.Forbidden, Erro("ASSINATURA_INVALIDA", "URL assinada inválida."));
            }
            if (DateTimeOffset.FromUnixTimeSeconds(long.Parse(expira, CultureInfo.InvariantCulture)) <= DateTimeOffset.UtcNow)
            {
                return (HttpStatusCode.Forbidden, Erro("URL_EXPIRADA", "URL assinada expirada."));
            }
            var contribuinte = Contribuinte(solicitacao.Cnpj);
            var raiz = solicitacao.Tipo == "debitos" || solicitacao.Tipo == "creditos";
            return (HttpStatusCode.OK, new JObject
            {
                ["tiqueteSolicitacao"] = tiquete,
                ["ni"] = raiz ? solicitacao.Cnpj : solicitacao.Cnpj.Substring(0, 8),
                ["niConsumidor"] = contribuinte["niConsumidor"],
                ["geradoEm"] = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                ["apuracao"] = contribuinte[solicitacao.Tipo] ?? new JArray()
            });
        }

        private static JToken TentarLer(string texto)
        {
            try
            {
                using (var leitor = new JsonTextReader(new StringReader(texto)) { FloatParseHandling = FloatParseHandling.Decimal, DateParseHandling = DateParseHandling.None })
                {
                    return JToken.Load(leitor);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static (HttpStatusCode, JToken) RecusaDarf(HttpStatusCode status, string codigo, string mensagem, params string[] dadosInvalidos)
        {
            var resposta = new JObject { ["cdRetorno"] = codigo, ["mensagem"] = mensagem };
            if (dadosInvalidos.Length > 0)
            {
                resposta["dadosInvalidos"] = new JArray(dadosInvalidos.Distinct());
            }
            return (status, resposta);
        }

        /// <summary>
        /// Confere opcaoPagamento e valorDarfParcial; devolve o nome do campo inválido ou null.
        /// </summary>
        private static string OpcaoInvalida(JObject item)
        {
            var opcao = item["opcaoPagamento"]?.Type == JTokenType.String ? (string)item["opcaoPagamento"] : null;
            if (opcao != "PAGAMENTO_TOTAL" && opcao != "PAGAMENTO_PARCIAL")
            {
                return "opcaoPagamento";
            }
            var parcial = item["valorDarfParcial"];
            return opcao == "PAGAMENTO_PARCIAL" && (parcial == null || (parcial.Type != JTokenType.Float && parcial.Type != JTokenType.Integer) || (decimal)parcial <= 0) ? "valorDarfParcial" : null;
        }

        private static JObject Darf(decimal total, string vencimento, string campoData, JObject valores)
        {
            var numero = (Interlocked.Increment(ref numeroDarf) + 7202500000000100L).ToString("D17", CultureInfo.InvariantCulture);
            var centavos = ((long)(total * 100)).ToString("D11", CultureInfo.InvariantCulture);
            var pagamento = new JObject { [campoData] = vencimento };
            pagamento.Merge(valores);
            return new JObject
            {
                ["cdRetorno"] = "DARF_GERADO",
                ["darf"] = new JObject
                {
                    ["chavePIX"] = "darf-" + numero,
                    ["codigoBarras"] = "858" + centavos + vencimento.Replace("-", "") + numero + "000000000",
                    ["linkDarfPDF"] = $"{origem}/darf/{numero}.pdf"
                },
                ["informacoesPagamento"] = pagamento
            };
        }

        /// <summary>
        /// DARF do adquirente: cada chave tem de ser de um débito do CNPJ nos dados; o valor é o
        /// saldo devedor (ou a parte pedida, se não for maior). Pagamento até o dia 20 do mês
        /// seguinte ao período.
        /// </summary>
        private static (HttpStatusCode, JToken) DarfAdquirente(string cnpj, string corpo)
        {
            var itens = TentarLer(corpo) as JArray;
            var invalidos = (itens == null || itens.Count == 0 ? new[] { "solicitacoes" } : itens.SelectMany(i => !(i is JObject item)
                ? new[] { "solicitacoes" }
                : new[] { item["chaveDFE"]?.Type != JTokenType.String || ((string)item["chaveDFE"]).Length == 0 ? "chaveDFE" : null, OpcaoInvalida(item) }))
                .Concat(new[] { Cnpj(cnpj) ? null : "cnpj" }).Where(c => c != null).ToArray();
            if (invalidos.Length > 0)
            {
                return RecusaDarf(HttpStatusCode.BadRequest, "DADOS_DE_ENTRADA_INVALIDOS", "Dados de entrada inválidos.", invalidos);
            }
            var total = 0m;
            var periodo = "";
            foreach (JObject item in itens)
            {
                var chave = (string)item["chaveDFE"];
                var achado = ((JObject)dados["contribuintes"]).Properties()
                    .SelectMany(c => c.Value["debitos"].SelectMany(p => p["debitos"].Select(d => new { Cnpj = c.Name, Pa = (string)p["pa"], Debito = d })))
                    .FirstOrDefault(d => (string)d.Debito["chave"] == chave);
                if (achado == null)
                {
                    return RecusaDarf(HttpStatusCode.NotFound, "DFE_NAO_ENCONTRADO", "DF-e não encontrado.");
                }
                if (achado.Cnpj != cnpj.Substring(0, 8))
                {
                    return RecusaDarf((HttpStatusCode)422, "CNPJ_NAO_ADQUIRENTE", "O CNPJ não é o adquirente do DF-e.");
                }
                var saldo = (decimal)achado.Debito["cbs"]["saldoDevedor"];
                var valor = (string)item["opcaoPagamento"] == "PAGAMENTO_PARCIAL" ? (decimal)item["valorDarfParcial"] : saldo;
                if (valor > saldo)
                {
                    return RecusaDarf((HttpStatusCode)422, "VALOR_PARCIAL_SUPERIOR_DFE", "Valor parcial superior ao saldo do DF-e.");
                }
                total += valor;
                periodo = string.CompareOrdinal(achado.Pa.Substring(3) + achado.Pa.Substring(0, 2), periodo) > 0 ? achado.Pa.Substring(3) + achado.Pa.Substring(0, 2) : periodo;
            }
            var limite = new DateTime(int.Parse(periodo.Substring(0, 4), CultureInfo.InvariantCulture), int.Parse(periodo.Substring(4), CultureInfo.InvariantCulture), 20).AddMonths(1);
            return (HttpStatusCode.OK, Darf(total, limite.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "dataMaximaPagamento",
                new JObject { ["valorDarfPrincipal"] = total, ["valorDarfTotal"] = total }));
        }

        /// <summary>
        /// DARF do contribuinte para um período dos dados: principal, multa e juros; o pagamento
        /// parcial cobre só o principal pedido.
        /// </summary>
        private static (HttpStatusCode, JToken) DarfContribuinte(string cnpj, string corpo)
        {
            var envio = TentarLer(corpo) as JObject;
            var invalidos = envio == null ? new[] { "pa" } : new[]
            {
                Cnpj(cnpj) ? null : "cnpj",
                envio["pa"]?.Type == JTokenType.String && Regex.IsMatch((string)envio["pa"], @"\A(0[1-9]|1[0-2])/[0-9]{4}\z") ? null : "pa",
                OpcaoInvalida(envio)
            }.Where(c => c != null).ToArray();
            if (invalidos.Length > 0)
            {
                return RecusaDarf(HttpStatusCode.BadRequest, "DADOS_DE_ENTRADA_INVALIDOS", "Dados de entrada inválidos.", invalidos);
            }
            var apuracao = Contribuinte(cnpj)?["darfContribuinte"]?[(string)envio["pa"]];
            if (apuracao == null)
            {
                return RecusaDarf(HttpStatusCode.NotFound, "DFE_NAO_ENCONTRADO", "Nada a recolher no período.");
            }
            decimal principal = (decimal)apuracao["principal"], multa = (decimal)apuracao["multa"], juros = (decimal)apuracao["juros"];
            if ((string)envio["opcaoPagamento"] == "PAGAMENTO_PARCIAL")
            {
                if ((decimal)envio["valorDarfParcial"] > principal + multa + juros)
                {
                    return RecusaDarf((HttpStatusCode)422, "VALOR_PARCIAL_SUPERIOR_DFE", "Valor parcial superior ao devido no período.");
                }
                principal = (decimal)envio["valorDarfParcial"];
                multa = juros = 0m;
            }
            return (HttpStatusCode.OK, Darf(principal + multa + juros, (string)apuracao["vencimento"], "dataVencimento", new JObject
            {
                ["valorDarfPrincipal"] = principal,
                ["valorDarfMulta"] = multa,
                ["valorDarfJuros"] = juros,
                ["valorDarfTotal"] = principal + multa + juros
            }));
        }
    }
}
