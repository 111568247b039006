// Exemplo da parte do ERP: autentica, abre a consulta de débitos, acompanha a situação, pega o
// link, baixa o arquivo e mostra os totais, e gera o DARF de um documento.
// Uso: mono AACBS.Exemplo.exe host:porta [clientId] [clientSecret] [cnpj]
using System;
using System.Linq;
using System.Threading;
using Evvinor.Business.DFe.Servicos;
using Evvinor.Business.DFe.Servicos.AACBS;
using XmlAACBS = Evvinor.Business.DFe.Xml.AACBS;

namespace AACBS.Exemplo
{
    internal static class Program
    {
        /// <summary>
        /// Runs the steps in a fixed order, each needing the previous result: login, debt query
        /// ticket, polling, signed link, download and DARF. It returns 2 when arguments are
        /// missing, 1 when a step is refused and 0 at the end.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Uso: AACBS.Exemplo.exe host:porta [clientId] [clientSecret] [cnpj]");
                return 2;
            }
            // O servidor das rotas do AACBS é uma configuração (variável de ambiente).
            Environment.SetEnvironmentVariable("EVVINOR_AACBS_SERVIDOR", args[0]);
            var cnpj = args.Length > 3 ? args[3] : "12345678000195";
            // ConferirAmbiente in the AACBS ServicoBase accepts only Producao. The same instance
            // is passed to every service below.
            var configuracao = new Configuracao
            {
                TipoAmbiente = TipoAmbiente.Producao,
                ClientID = args.Length > 1 ? args[1] : "erp-exemplo",
                ClientSecret = args.Length > 2 ? args[2] : "segredo-exemplo"
            };

            var autenticar = new Autenticar(new XmlAACBS.Autenticar(), configuracao);
            autenticar.Executar();
            // For Autenticar, a rejected login comes back as a result with Error set instead of an
            // exception, and HttpStatusCode holds the login status.
            if (autenticar.Result.Error != null)
            {
                Console.WriteLine($"Autenticação recusada: {autenticar.Result.Error} (HTTP {(int)autenticar.HttpStatusCode})");
                return 1;
            }
            Console.WriteLine($"Token {autenticar.Result.TokenType}, válido por {autenticar.Result.ExpiresIn} s");

            var debitos = new ConsultarDebitos(new XmlAACBS.ConsultarDebitos { Cnpj = cnpj }, configuracao);
            debitos.Executar();
            var tiquete = debitos.Result.TiqueteSolicitacao;
            // A null ticket means the query was not accepted; CodigoErro and MensagemErro give the
            // reason.
            if (tiquete == null)
            {
                Console.WriteLine($"Consulta recusada: {debitos.Result.CodigoErro} {debitos.Result.MensagemErro}");
                return 1;
            }
            Console.WriteLine($"Solicitação {tiquete} (tempo estimado {debitos.Result.TEASegundos} s)");

            var situacao = new ConsultarSituacaoSolicitacao(new XmlAACBS.ConsultarSituacaoSolicitacao { TiqueteSolicitacao = tiquete }, configuracao);
            // Sleeps one second before each query, including the first, and polls while the state
            // is Pendente or EmProcessamento. There is no attempt limit, so the loop ends only
            // when the service reports another state, and anything but Concluida counts as
            // failure.
            do
            {
                Thread.Sleep(1000);
                situacao.Executar();
                Console.WriteLine($"Situação: {situacao.Result.Situacao}");
            }
            while (situacao.Result.Situacao == XmlAACBS.SituacaoSolicitacaoAACBS.Pendente || situacao.Result.Situacao == XmlAACBS.SituacaoSolicitacaoAACBS.EmProcessamento);
            if (situacao.Result.Situacao != XmlAACBS.SituacaoSolicitacaoAACBS.Concluida)
            {
                Console.WriteLine($"{situacao.Result.CodigoErro} {situacao.Result.MensagemErro}");
                return 1;
            }

            var link = new ConsultarLinkDownload(new XmlAACBS.ConsultarLinkDownload { TiqueteSolicitacao = tiquete }, configuracao);
            link.Executar();
            Console.WriteLine($"Link válido até {link.Result.UrlAssinadaExpiraEm:u}");

            // Cnpj takes the first eight characters, so 12345678000195 gives 12345678. The expiry
            // goes along so that Baixar refuses a URL whose expiry is at or before the current
            // clock.
            var baixar = new BaixarArquivoRetorno(new XmlAACBS.BaixarArquivoRetorno
            {
                TipoConsulta = XmlAACBS.TipoConsultaAACBS.Debitos,
                Cnpj = cnpj.Substring(0, 8),
                TiqueteSolicitacao = tiquete,
                UrlAssinada = link.Result.UrlAssinada,
                UrlAssinadaExpiraEm = link.Result.UrlAssinadaExpiraEm
            }, configuracao);
            baixar.Executar();
            var arquivo = baixar.Result.ArquivoDebitos;
            foreach (var periodo in arquivo.Apuracao)
            {
                Console.WriteLine($"PA {periodo.Pa}: {periodo.Debitos.Count} débito(s), apurado {periodo.Debitos.Sum(d => d.Cbs.Apurado):0.00}, saldo devedor {periodo.Debitos.Sum(d => d.Cbs.SaldoDevedor):0.00}");
            }
            // First throws InvalidOperationException when no period has a debit. Debits are taken
            // in file order across periods.
            var primeiro = arquivo.Apuracao.SelectMany(p => p.Debitos).First();
            Console.WriteLine($"Total do saldo devedor: {arquivo.Apuracao.SelectMany(p => p.Debitos).Sum(d => d.Cbs.SaldoDevedor):0.00}");

            var darf = new GerarDarfAdquirente(new XmlAACBS.GerarDarfAdquirente
            {
                Cnpj = cnpj,
                Solicitacoes = new System.Collections.Generic.List<XmlAACBS.SolicitacaoDarfAdquirente>
                {
                    new XmlAACBS.SolicitacaoDarfAdquirente { ChaveDFE = primeiro.Chave, OpcaoPagamento = "PAGAMENTO_TOTAL" }
                }
            }, configuracao);
            darf.Executar();
            Console.WriteLine($"DARF da chave {primeiro.Chave}: {darf.Result.CdRetorno} {darf.Result.Mensagem}");
            // A null Darf means no document was issued, so only the return code and message are
            // printed.
            if (darf.Result.Darf != null)
            {
                Console.WriteLine($"  valor {darf.Result.InformacoesPagamento.ValorDarfTotal:0.00}, pagar até {darf.Result.InformacoesPagamento.DataMaximaPagamento}");
                Console.WriteLine($"  código de barras {darf.Result.Darf.CodigoBarras}");
                Console.WriteLine($"  PDF {darf.Result.Darf.LinkDarfPDF}");
            }
            return 0;
        }
    }
}
