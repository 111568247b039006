/*
 * Runs the AACBS service classes against a local server process that the AACBSStandIn fixture
 * starts once for the class. The tests cover authentication, opening the four kinds of query,
 * polling, getting the link, downloading and reading the file, and generating both kinds of DARF.
 * The helpers chain calls in the order the services need: open a query for a ticket, poll until
 * Concluida, ask for the link, then download with that URL and its expiry. Expected codes and
 * totals are the ones this server answers with.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Evvinor.Business.DFe.Servicos;
using Evvinor.Business.DFe.Xml.AACBS;
using Xunit;
using Svc = Evvinor.Business.DFe.Servicos.AACBS;
using XmlAACBS = Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Tests.DFe
{
    /// <summary>
    /// Inicia o stand-in do AACBS (stubs/aacbs) numa porta livre, aponta EVVINOR_AACBS_SERVIDOR
    /// para ele e o encerra pelo id do processo. O certificado vem de stubs/aacbs/certificado.sh.
    /// </summary>
    public sealed class AACBSStandIn : IDisposable
    {
        /// <summary>
        /// Only the id is kept, because the Process object is disposed when the constructor ends;
        /// Dispose finds the process again by this id.
        /// </summary>
        private readonly int id;

        public AACBSStandIn()
        {
            // CodeBase: a pasta de saída dos testes, não a cópia de sombra.
            var exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(AACBSStandIn).Assembly.CodeBase).LocalPath), "AACBS.Stub.exe");
            using (var processo = Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                id = processo.Id;
                // The first line on the process's standard output is read as its base URI. Null
                // means the output closed before any line, and the constructor throws.
                var origem = processo.StandardOutput.ReadLine()
                    ?? throw new InvalidOperationException("O stand-in do AACBS não iniciou (rode stubs/aacbs/certificado.sh).");
                // Only the authority (host and port) is stored. The variable is process-wide, so
                // every service created later in this test run uses it.
                Environment.SetEnvironmentVariable("EVVINOR_AACBS_SERVIDOR", new Uri(origem).Authority);
            }
        }

        public void Dispose()
        {
            // GetProcessById throws ArgumentException when no process with this id is running.
            using (var processo = Process.GetProcessById(id))
            {
                processo.Kill();
                processo.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Os dez serviços AACBS contra o stand-in, como o ERP os usa.
    /// </summary>
    public class AACBSServicosTests : IClassFixture<AACBSStandIn>
    {
        private const string Cnpj = "12345678";
        private const string CnpjCompleto = "12345678000195";
        private const string Chave = "35250112345678000195550010000012341000012345";

        /// <summary>
        /// Builds a new configuration on each call. The ids "desconhecido" and "outro" give clients
        /// the server refuses.
        /// </summary>
        private static Configuracao Cfg(string id = "erp-exemplo") => new Configuracao { TipoAmbiente = TipoAmbiente.Producao, ClientID = id, ClientSecret = "segredo-exemplo" };

        /// <summary>
        /// Runs the service and returns it, so its result, status and raw response can be read in
        /// one expression.
        /// </summary>
        private static T Executar<T>(T servico) where T : Svc.ServicoBase
        {
            servico.Executar();
            return servico;
        }

        private static string AbrirDebitos() => Executar(new Svc.ConsultarDebitos(new XmlAACBS.ConsultarDebitos { Cnpj = CnpjCompleto }, Cfg())).Result.TiqueteSolicitacao;

        /// <summary>
        /// Consulta a situação até concluir (o stand-in conclui na segunda) e pega o link.
        /// </summary>
        private static RetConsultarLinkDownload Link(string tiquete)
        {
            // The same object runs twice: the first run must read EmProcessamento and the second
            // Concluida. Only after that is the link requested.
            var situacao = new Svc.ConsultarSituacaoSolicitacao(new XmlAACBS.ConsultarSituacaoSolicitacao { TiqueteSolicitacao = tiquete }, Cfg());
            Assert.Equal(SituacaoSolicitacaoAACBS.EmProcessamento, Executar(situacao).Result.Situacao);
            Assert.Equal(SituacaoSolicitacaoAACBS.Concluida, Executar(situacao).Result.Situacao);
            return Executar(new Svc.ConsultarLinkDownload(new XmlAACBS.ConsultarLinkDownload { TiqueteSolicitacao = tiquete }, Cfg())).Result;
        }

        /// <summary>
        /// Uses the 8-digit Cnpj even when the query was opened with CnpjCompleto. The link's URL
        /// and expiry are passed on unchanged, so the download checks expiry against them.
        /// </summary>
        private static XmlAACBS.BaixarArquivoRetorno Envio(TipoConsultaAACBS tipo, string tiquete, RetConsultarLinkDownload link) => new XmlAACBS.BaixarArquivoRetorno
        {
            TipoConsulta = tipo, Cnpj = Cnpj, TiqueteSolicitacao = tiquete, UrlAssinada = link.UrlAssinada, UrlAssinadaExpiraEm = link.UrlAssinadaExpiraEm
        };

        [Fact]
        public void Autenticar_TokenOuClienteRecusado()
        {
            var autenticar = Executar(new Svc.Autenticar(new XmlAACBS.Autenticar(), Cfg()));
            Assert.Equal("Bearer", autenticar.Result.TokenType);
            Assert.False(string.IsNullOrEmpty(autenticar.Result.AccessToken));
            // The result is also kept as XML in RetornoWSString, under a retAutenticar element.
            Assert.Contains("<retAutenticar", autenticar.RetornoWSString);

            // For Autenticar itself a refused client does not throw; the OAuth error and the 401
            // status stay in the result.
            var recusado = Executar(new Svc.Autenticar(new XmlAACBS.Autenticar(), Cfg("desconhecido")));
            Assert.Equal("invalid_client", recusado.Result.Error);
            Assert.Equal(HttpStatusCode.Unauthorized, recusado.HttpStatusCode);
            // Numa operação fiscal, o cliente recusado é exceção; um token inválido volta como erro do serviço.
            var erro = Assert.Throws<Svc.AACBSAutenticacaoException>(new Svc.ConsultarDebitos(new XmlAACBS.ConsultarDebitos { Cnpj = Cnpj }, Cfg("outro")).Executar);
            Assert.Equal("invalid_client", erro.CodigoOAuth);
            var tokenInvalido = Cfg();
            tokenInvalido.AACBSToken = "invalido";
            // Cfg() is a valid client, so TIQUETE-free TOKEN_INVALIDO can only come from the
            // preset AACBSToken. It comes back in Result with 401 instead of as an exception.
            var debitos = Executar(new Svc.ConsultarDebitos(new XmlAACBS.ConsultarDebitos { Cnpj = Cnpj }, tokenInvalido));
            Assert.Equal("TOKEN_INVALIDO", debitos.Result.CodigoErro);
            Assert.Equal(HttpStatusCode.Unauthorized, debitos.HttpStatusCode);
        }

        [Theory]
        [InlineData(TipoConsultaAACBS.Debitos, 350.0)]
        [InlineData(TipoConsultaAACBS.Creditos, 50.0)]
        [InlineData(TipoConsultaAACBS.Pagamentos, 150.0)]
        [InlineData(TipoConsultaAACBS.Recolhimentos, 82.4)]
        public void Consulta_SituacaoLinkEArquivoDoTipo(TipoConsultaAACBS tipo, double total)
        {
            // The request is raw XML built from the enum name, giving consultarDebitos,
            // consultarCreditos and so on, so the enum member names must match the element names.
            var xml = $"<consultar{tipo} xmlns='{AACBSRegrasTests.Ns}'><cnpj>{CnpjCompleto}</cnpj></consultar{tipo}>";
            Svc.ServicoBase abertura = tipo == TipoConsultaAACBS.Debitos ? new Svc.ConsultarDebitos(xml, Cfg())
                : tipo == TipoConsultaAACBS.Creditos ? new Svc.ConsultarCreditos(xml, Cfg())
                : tipo == TipoConsultaAACBS.Pagamentos ? (Svc.ServicoBase)new Svc.ConsultarPagamentos(xml, Cfg()) : new Svc.ConsultarRecolhimentos(xml, Cfg());
            abertura.Executar();
            Assert.Equal(HttpStatusCode.Created, abertura.HttpStatusCode);
            // abertura is typed as ServicoBase, so the ticket is read from RetornoWSXML in the
            // AACBS namespace instead of from a typed Result.
            var tiquete = abertura.RetornoWSXML.DocumentElement["tiqueteSolicitacao", AACBSRegrasTests.Ns].InnerText;

            var arquivo = Executar(new Svc.BaixarArquivoRetorno(Envio(tipo, tiquete, Link(tiquete)), Cfg())).Result;
            // The summed field differs by type: saldoDevedor for debits, unused credit balance for
            // credits, and each composition's Total for payments. Recolhimentos files also list
            // their items under Pagamentos.
            var soma = tipo == TipoConsultaAACBS.Debitos ? arquivo.ArquivoDebitos.Apuracao.SelectMany(a => a.Debitos).Sum(d => d.Cbs.SaldoDevedor)
                : tipo == TipoConsultaAACBS.Creditos ? arquivo.ArquivoCreditos.Apuracao.SelectMany(a => a.Creditos).Sum(c => c.Cbs.Apropriacao.Utilizacao.NaoUtilizado.SaldoCredor)
                : tipo == TipoConsultaAACBS.Pagamentos ? arquivo.ArquivoPagamentos.Apuracao.SelectMany(a => a.Pagamentos).SelectMany(p => p.Composicao).Sum(c => c.Total)
                : arquivo.ArquivoRecolhimentos.Apuracao.SelectMany(a => a.Pagamentos).SelectMany(p => p.Composicao).Sum(c => c.Total);
            // The attribute value is a double. Converting it to decimal rounds to 15 significant
            // digits, so 82.4 becomes exactly 82.4m.
            Assert.Equal((decimal)total, soma);
        }

        [Fact]
        public void Consulta_TiqueteDesconhecidoELinkVencidoOuAlterado()
        {
            // An unknown ticket does not throw: the situation reads Erro with
            // TIQUETE_NAO_ENCONTRADO, and the link service returns the same code.
            var situacao = Executar(new Svc.ConsultarSituacaoSolicitacao(new XmlAACBS.ConsultarSituacaoSolicitacao { TiqueteSolicitacao = "desconhecido" }, Cfg()));
            Assert.Equal(SituacaoSolicitacaoAACBS.Erro, situacao.Result.Situacao);
            Assert.Equal("TIQUETE_NAO_ENCONTRADO", situacao.Result.CodigoErro);
            Assert.Equal("TIQUETE_NAO_ENCONTRADO", Executar(new Svc.ConsultarLinkDownload(new XmlAACBS.ConsultarLinkDownload { TiqueteSolicitacao = "desconhecido" }, Cfg())).Result.CodigoErro);

            var tiquete = AbrirDebitos();
            var link = Link(tiquete);
            // Setting the clock to the link's own expiry instant makes the download fail as
            // expired without waiting.
            var vencido = new Svc.BaixarArquivoRetorno(Envio(TipoConsultaAACBS.Debitos, tiquete, link), Cfg()) { RelogioUtc = () => link.UrlAssinadaExpiraEm.Value };
            Assert.Contains("expirada", Assert.Throws<InvalidOperationException>(vencido.Executar).Message);
            var alterado = Envio(TipoConsultaAACBS.Debitos, tiquete, link);
            // Changing the signature parameter makes the server answer 403. Executar then throws
            // FormatException naming the query type, yet HttpStatusCode and Result.ErroLocal are
            // still set.
            alterado.UrlAssinada = alterado.UrlAssinada.Replace("assinatura=", "assinatura=0");
            var baixar = new Svc.BaixarArquivoRetorno(alterado, Cfg());
            Assert.Contains("(DEBITOS)", Assert.Throws<FormatException>(baixar.Executar).Message);
            Assert.Equal(HttpStatusCode.Forbidden, baixar.HttpStatusCode);
            Assert.NotNull(baixar.Result.ErroLocal);
        }

        [Fact]
        public void GerarDarfAdquirente_GeradoOuRecusado()
        {
            // Each call sends a single solicitacao for the 8-digit Cnpj.
            RetGerarDarfAdquirente Darf(string chave, string opcao, decimal? parcial = null) => Executar(new Svc.GerarDarfAdquirente(new XmlAACBS.GerarDarfAdquirente
            {
                Cnpj = Cnpj,
                Solicitacoes = new System.Collections.Generic.List<SolicitacaoDarfAdquirente> { new SolicitacaoDarfAdquirente { ChaveDFE = chave, OpcaoPagamento = opcao, ValorDarfParcial = parcial } }
            }, Cfg())).Result;

            // A partial payment of 100.5 gives a DARF whose total equals that value, with no
            // invalid fields. A full payment gives principal 150, so a partial 150.01 exceeds it
            // and is refused.
            var gerado = Darf(Chave, "PAGAMENTO_PARCIAL", 100.5m);
            Assert.Equal("DARF_GERADO", gerado.CdRetorno);
            Assert.Equal(100.5m, gerado.InformacoesPagamento.ValorDarfTotal);
            Assert.Equal("2025-02-20", gerado.InformacoesPagamento.DataMaximaPagamento);
            Assert.Null(gerado.DadosInvalidos);
            Assert.Equal(150m, Darf(Chave, "PAGAMENTO_TOTAL").InformacoesPagamento.ValorDarfPrincipal);
            // Replacing every '1' gives a key the server does not know.
            Assert.Equal("DFE_NAO_ENCONTRADO", Darf(Chave.Replace('1', '9'), "PAGAMENTO_TOTAL").CdRetorno);
            Assert.Equal("VALOR_PARCIAL_SUPERIOR_DFE", Darf(Chave, "PAGAMENTO_PARCIAL", 150.01m).CdRetorno);
            // A null ChaveDFE is refused with chaveDFE listed in DadosInvalidos.
            var invalido = Darf(null, "PAGAMENTO_TOTAL");
            Assert.Equal("DADOS_DE_ENTRADA_INVALIDOS", invalido.CdRetorno);
            Assert.Equal(new[] { "chaveDFE" }, invalido.DadosInvalidos);
        }

        [Fact]
        public void GerarDarfContribuinte_GeradoOuRecusado()
        {
            RetGerarDarfContribuinte Darf(string pa) => Executar(new Svc.GerarDarfContribuinte(new XmlAACBS.GerarDarfContribuinte { Cnpj = CnpjCompleto, Pa = pa, OpcaoPagamento = "PAGAMENTO_TOTAL" }, Cfg())).Result;
            var gerado = Darf("01/2025");
            Assert.Equal("DARF_GERADO", gerado.CdRetorno);
            Assert.Equal(6.4m, gerado.InformacoesPagamento.ValorDarfMulta);
            Assert.Equal(329.6m, gerado.InformacoesPagamento.ValorDarfTotal);
            Assert.Equal("2025-02-20", gerado.InformacoesPagamento.DataVencimento);
            // Only the period changes, and this one is answered with DFE_NAO_ENCONTRADO.
            Assert.Equal("DFE_NAO_ENCONTRADO", Darf("02/2025").CdRetorno);
        }
    }
}
