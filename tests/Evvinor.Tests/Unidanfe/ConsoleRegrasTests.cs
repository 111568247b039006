/*
 * Each test calls UnidanfeServicesConsole.Execute inside this test process and checks what the
 * native layer received or what was left on disk. When the third argument is true, the session
 * stays loaded after the call, so each sent parameter can be read back by name. Those tests always
 * end with Kill(false) in a finally block. Other tests leave the session closed and check side
 * effects instead: whether a temporary input file is deleted, and the value of
 * LastStartProcessResult. The shared "UnidanfeSequencial" collection makes xUnit run these tests
 * one at a time, together with the other tests that share the native session.
 */
using System.IO;
using System.Linq;
using Evvinor.Unidanfe;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Console;
using Evvinor.Unidanfe.Enumerations;
using Evvinor.Unidanfe.Exceptions;
using Xunit;
using static Evvinor.Tests.Unidanfe.UnidanfeAmbiente;

namespace Evvinor.Tests.Unidanfe
{
    /// <summary>
    /// Regras do console, por UnidanfeServicesConsole.Execute com o renderizador substituto carregado
    /// neste processo; a sessão fica aberta (keepDllLoaded) para ler de volta o que foi enviado.
    /// </summary>
    [Collection("UnidanfeSequencial")]
    public class ConsoleRegrasTests
    {
        /// <summary>
        /// Reads a parameter back from the session that was left loaded. The asserts below expect
        /// an empty string for any parameter that was never sent.
        /// </summary>
        private static string Enviado(string nome) => UnidanfeDLL.GetParameter(nome);

        [Fact]
        public void Dfe_NoMaximoNoveAnexosETEF_FlagsComo1Ou0_NulosFicamDeFora()
        {
            var pasta = NovaPasta();
            // Ten values against nine slots: "item9" must land in Anexo9 and ComprovanteTEF9, and
            // "item10" must be dropped, so Anexo10 and ComprovanteTEF10 read back empty.
            var dez = Enumerable.Range(1, 10).Select(i => "item" + i).ToList();
            try
            {
                UnidanfeServicesConsole.Execute(AcoesDLL.DFE, new UnidanfeConfiguration
                {
                    Arquivo = EscreverNFe(pasta),
                    PastaPDF = pasta,
                    PastaConfiguracao = pasta,
                    Anexos = dez,
                    ComprovanteTEF = dez,
                    Imprimir = true,
                    Visualizar = false
                }, true);

                Assert.Equal("item9", Enviado("Anexo9"));
                Assert.Equal("", Enviado("Anexo10"));
                Assert.Equal("item9", Enviado("ComprovanteTEF9"));
                Assert.Equal("", Enviado("ComprovanteTEF10"));
                // Booleans are sent as "1" or "0". Cancelada is never set, so it is not sent at
                // all and reads back empty.
                Assert.Equal("1", Enviado("Imprimir"));
                Assert.Equal("0", Enviado("Visualizar"));
                Assert.Equal("", Enviado("Cancelada"));
            }
            finally
            {
                // Closes the session that was kept open, even after a failed assertion, so the
                // next test in the collection starts without leftover parameters.
                UnidanfeServicesConsole.Kill(false);
            }
        }

        [Fact]
        public void PortaSmtp_DfeSoPositiva_EmailExtQualquerDiferenteDeZero()
        {
            var pasta = NovaPasta();
            try
            {
                // For DFE, a port that is not positive is left out (-1 reads back empty). For
                // EMAIL_EXT, any nonzero port is forwarded, so the same -1 arrives as "-1".
                UnidanfeServicesConsole.Execute(AcoesDLL.DFE, new UnidanfeConfiguration { Arquivo = EscreverNFe(pasta), PastaPDF = pasta, PastaConfiguracao = pasta, SmtpPorta = -1 }, true);
                Assert.Equal("", Enviado("SmtpPorta"));

                UnidanfeServicesConsole.Execute(AcoesDLL.EMAIL_EXT, new UnidanfeConfiguration { PastaConfiguracao = pasta, SmtpPorta = -1 }, true);
                Assert.Equal("-1", Enviado("SmtpPorta"));
            }
            finally
            {
                UnidanfeServicesConsole.Kill(false);
            }
        }

        [Fact]
        public void ArquivoTemporario_SoOQueEstaNaPastaTmpEApagado()
        {
            var pasta = NovaPasta();
            // Only an input file under a tmp/evvinor.unidanfe folder counts as temporary and is
            // deleted after the run. The identical file in the caller's folder must survive.
            var tmp = Path.Combine(pasta, "tmp", "evvinor.unidanfe");
            Directory.CreateDirectory(tmp);
            var temporario = EscreverNFe(tmp);
            var doCliente = EscreverNFe(pasta);

            UnidanfeServicesConsole.Execute(AcoesDLL.DFE, new UnidanfeConfiguration { Arquivo = temporario, PastaPDF = pasta, PastaConfiguracao = pasta });
            UnidanfeServicesConsole.Execute(AcoesDLL.DFE, new UnidanfeConfiguration { Arquivo = doCliente, PastaPDF = pasta, PastaConfiguracao = pasta });

            Assert.False(File.Exists(temporario));
            Assert.True(File.Exists(doCliente));
        }

        [Fact]
        public void LastStartProcessResult_RetornoDaUltimaExecucao_NuloSeFalhouAntes()
        {
            var pasta = NovaPasta();
            // After a successful run, LastStartProcessResult holds the return of the last run,
            // here 0.
            UnidanfeServicesConsole.Execute(AcoesDLL.DFE, new UnidanfeConfiguration { Arquivo = EscreverNFe(pasta), PastaPDF = pasta, PastaConfiguracao = pasta });
            Assert.Equal(0, UnidanfeServicesConsole.LastStartProcessResult);

            // A missing input file fails inside the run with UnidanfeException, and the recorded
            // result becomes -1.
            Assert.Throws<UnidanfeException>(() => UnidanfeServicesConsole.Execute(AcoesDLL.DFE, new UnidanfeConfiguration { Arquivo = Path.Combine(pasta, "nada.xml"), PastaConfiguracao = pasta }));
            Assert.Equal(-1, UnidanfeServicesConsole.LastStartProcessResult);

            // PastaPDF sob um arquivo não pode ser criada: falha antes do DFEEXECUTA.
            var arquivo = EscreverNFe(pasta);
            Assert.ThrowsAny<System.Exception>(() => UnidanfeServicesConsole.Execute(AcoesDLL.DFE, new UnidanfeConfiguration { Arquivo = arquivo, PastaPDF = Path.Combine(arquivo, "pdf"), PastaConfiguracao = pasta }));
            // The earlier failure stops before any run, so the result is null rather than the
            // previous -1.
            Assert.Null(UnidanfeServicesConsole.LastStartProcessResult);
        }
    }
}
