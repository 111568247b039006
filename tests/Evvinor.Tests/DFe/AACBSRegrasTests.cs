/*
 * Tests the AACBS rules that run locally. It checks schema validation of each operation's request
 * XML, refusal of bad requests by the service classes before they run, and AACBSFormat's parsing
 * and formatting of instants and decimals. The static constructor fills in the server environment
 * variable only when it is unset, so the services always have a server address to build routes
 * from. Ns and Producao are shared with the other AACBS test classes.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Xml;
using Evvinor.Business.DFe.Servicos;
using Svc = Evvinor.Business.DFe.Servicos.AACBS;
using Evvinor.Business.DFe.Xml.AACBS;
using Evvinor.Exceptions;
using Xunit;

namespace Evvinor.Tests.DFe
{
    /// <summary>
    /// Regras dos serviços AACBS que não dependem do web service: validação do envio, formatos,
    /// contrato das respostas JSON, tíquete, URL assinada e cache de token.
    /// </summary>
    public class AACBSRegrasTests
    {
        /// <summary>
        /// Namespace every valid request root must carry; the same body under any other namespace
        /// fails validation.
        /// </summary>
        internal const string Ns = "http://www.evvinor.com.br/dfe/aacbs";

        static AACBSRegrasTests()
        {
            // As rotas precisam de um servidor; nenhum teste deste arquivo chega a ele.
            if (Environment.GetEnvironmentVariable("EVVINOR_AACBS_SERVIDOR") == null)
            {
                // A value already in the environment, such as the one AACBSStandIn sets, is kept.
                Environment.SetEnvironmentVariable("EVVINOR_AACBS_SERVIDOR", "localhost:9");
            }
        }

        /// <summary>
        /// Production configuration with a client id and secret. Homologacao is refused with
        /// InvalidOperationException, so services built in these tests use TipoAmbiente.Producao.
        /// </summary>
        internal static Configuracao Producao() => new Configuracao { TipoAmbiente = TipoAmbiente.Producao, ClientID = "cliente", ClientSecret = "segredo" };

        /// <summary>
        /// Parses the XML and asks ValidarEstruturaXML to check it against the given service's
        /// contract in production, returning only whether it passed. Text that does not parse
        /// throws from LoadXml instead of returning false.
        /// </summary>
        private static bool Valida(Servico servico, string xml)
        {
            var documento = new XmlDocument();
            documento.LoadXml(xml);
            var configuracao = new Configuracao { TipoDFe = TipoDFe.AACBS, Servico = servico, TipoAmbiente = TipoAmbiente.Producao };
            return new ValidarEstruturaXML().ValidarServico(documento, configuracao).Validado;
        }

        /// <summary>
        /// In each row's template, {0} takes the namespace and {1} takes the field that fills the
        /// request route. The third value is that field, or null for autenticar, which has none.
        /// Example: for AACBSConsultarPagamentos, {1} becomes &lt;cnpj&gt;12345678&lt;/cnpj&gt;.
        /// </summary>
        [Theory]
        [InlineData(Servico.AACBSAutenticar, "<autenticar xmlns='{0}'>{1}</autenticar>", null)]
        [InlineData(Servico.AACBSConsultarDebitos, "<consultarDebitos xmlns='{0}'>{1}<urlRetorno>https://erp/x</urlRetorno></consultarDebitos>", "<cnpj>12345678</cnpj>")]
        [InlineData(Servico.AACBSConsultarCreditos, "<consultarCreditos xmlns='{0}'>{1}<urlRetorno/></consultarCreditos>", "<cnpj>12345678</cnpj>")]
        [InlineData(Servico.AACBSConsultarPagamentos, "<consultarPagamentos xmlns='{0}'>{1}</consultarPagamentos>", "<cnpj>12345678</cnpj>")]
        [InlineData(Servico.AACBSConsultarRecolhimentos, "<consultarRecolhimentos xmlns='{0}'>{1}</consultarRecolhimentos>", "<cnpj>12345678</cnpj>")]
        [InlineData(Servico.AACBSConsultarSituacaoSolicitacao, "<consultarSituacaoSolicitacao xmlns='{0}'>{1}</consultarSituacaoSolicitacao>", "<tiqueteSolicitacao>t-1</tiqueteSolicitacao>")]
        [InlineData(Servico.AACBSConsultarLinkDownload, "<consultarLinkDownload xmlns='{0}'>{1}</consultarLinkDownload>", "<tiqueteSolicitacao>t-1</tiqueteSolicitacao>")]
        [InlineData(Servico.AACBSBaixarArquivoRetorno, "<baixarArquivoRetorno xmlns='{0}'><tipoConsulta>Debitos</tipoConsulta><cnpj>12345678</cnpj><tiqueteSolicitacao>t</tiqueteSolicitacao>{1}</baixarArquivoRetorno>", "<urlAssinada>https://h/a</urlAssinada>")]
        [InlineData(Servico.AACBSGerarDarfAdquirente, "<gerarDarfAdquirente xmlns='{0}'>{1}<solicitacoes><item><chaveDFE>k</chaveDFE><opcaoPagamento>PAGAMENTO_PARCIAL</opcaoPagamento><valorDarfParcial>1.50</valorDarfParcial></item></solicitacoes></gerarDarfAdquirente>", "<cnpj>12345678</cnpj>")]
        [InlineData(Servico.AACBSGerarDarfContribuinte, "<gerarDarfContribuinte xmlns='{0}'>{1}<pa>01/2025</pa><opcaoPagamento>TOTAL</opcaoPagamento></gerarDarfContribuinte>", "<cnpj>12345678</cnpj>")]
        public void Envio_ValidadoPeloContratoDaOperacao(Servico servico, string modelo, string campoDaRota)
        {
            Assert.True(Valida(servico, string.Format(modelo, Ns, campoDaRota)));
            // Skipped for autenticar, since there is no route field to drop.
            if (campoDaRota != null)
            {
                // Sem o campo que preenche a rota ({cnpj}, {tiqueteSolicitacao}, {urlAssinada}).
                Assert.False(Valida(servico, string.Format(modelo, Ns, "")));
            }
            // Elemento desconhecido e outro namespace.
            Assert.False(Valida(servico, string.Format(modelo.Replace("{1}", "{1}<extra/>"), Ns, campoDaRota)));
            // Both negative variants also format campoDaRota; for autenticar it is null, which
            // string.Format renders as empty. In the <extra/> variant, the extra element lands
            // right after the route field because it replaces the {1} placeholder itself.
            Assert.False(Valida(servico, string.Format(modelo, "urn:outro", campoDaRota)));
        }

        [Fact]
        public void Envio_RecusadoNoServico()
        {
            // Each of the three constructor calls below throws while initializing. In the third,
            // valid ConsultarCreditos XML only has its root renamed (both tags) to
            // consultarDebitos, so the root alone causes the refusal.
            var cfg = Producao();
            // Namespace errado, DTD e raiz de outra operação: recusados ao inicializar.
            Assert.Throws<ValidarXMLException>(() => new Svc.ConsultarDebitos("<consultarDebitos xmlns='urn:outro'><cnpj>1</cnpj></consultarDebitos>", cfg));
            // Root and namespace are right here, so the DTD and entity alone make the constructor
            // throw.
            Assert.Throws<ValidarXMLException>(() => new Svc.ConsultarDebitos("<!DOCTYPE consultarDebitos [<!ENTITY e 'x'>]><consultarDebitos xmlns='" + Ns + "'><cnpj>&e;</cnpj></consultarDebitos>", cfg));
            Assert.Throws<ValidarXMLException>(() => new Svc.ConsultarCreditos(new ConsultarCreditos { Cnpj = "12345678" }.GerarXML().OuterXml.Replace("consultarCreditos", "consultarDebitos"), cfg));
            // Sem CNPJ: recusado ao executar, antes de qualquer comunicação.
            var servico = new Svc.ConsultarDebitos(new ConsultarDebitos { UrlRetorno = "https://erp/x" }, cfg);
            // The constructor accepts an object without Cnpj. Executar then throws and also
            // records the failure in Result.ErroLocal.
            Assert.Throws<ValidarXMLException>(servico.Executar);
            Assert.NotNull(servico.Result.ErroLocal);
            // Só produção.
            Assert.Throws<InvalidOperationException>(() => new Svc.ConsultarDebitos(new ConsultarDebitos { Cnpj = "1" }, new Configuracao { TipoAmbiente = TipoAmbiente.Homologacao }));
        }

        [Fact]
        public void AACBSFormat_InstantesEValores()
        {
            // ParseInstant keeps the given offset (-03:00 stays -03:00). It reads fractional
            // seconds, so .5 becomes 500 ms, and reads Z as offset zero. Text without an offset,
            // or in day/month form, throws FormatException.
            Assert.Equal(new DateTimeOffset(2025, 1, 31, 10, 0, 0, TimeSpan.FromHours(-3)), AACBSFormat.ParseInstant("2025-01-31T10:00:00-03:00"));
            Assert.Equal(new DateTimeOffset(2025, 1, 31, 13, 0, 0, 500, TimeSpan.Zero), AACBSFormat.ParseInstant("2025-01-31T13:00:00.5Z"));
            Assert.Throws<FormatException>(() => AACBSFormat.ParseInstant("2025-01-31T10:00:00"));
            Assert.Throws<FormatException>(() => AACBSFormat.ParseInstant("31/01/2025 10:00"));
            var instante = new DateTimeOffset(2025, 1, 31, 10, 0, 0, TimeSpan.FromHours(-3));
            Assert.Equal(instante, AACBSFormat.ParseInstant(AACBSFormat.FormatInstant(instante)));

            var cultura = Thread.CurrentThread.CurrentCulture;
            // pt-BR uses a comma as its decimal separator, so running under it shows AACBSFormat
            // ignores the thread culture: 1234.5m formats as "1234.50" and "1,50" is refused. The
            // finally block restores the previous culture for later tests on this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                Assert.Equal("1234.50", AACBSFormat.FormatDecimal(1234.5m));
                Assert.Equal(-0.05m, AACBSFormat.ParseDecimal("-0.05"));
                Assert.Throws<FormatException>(() => AACBSFormat.ParseDecimal("1,50"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }
    }
}
