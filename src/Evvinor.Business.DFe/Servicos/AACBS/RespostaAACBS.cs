/*
 * Turns AACBS JSON responses, each paired with its HTTP status code, into the Xml.AACBS result
 * types for Autenticacao, Abertura, Situacao, Link, Arquivo, DarfAdquirente and DarfContribuinte.
 * Each entry point wraps the root element in Objeto with path "$". It then uses the status code
 * and a discriminating field to choose the response shape it accepts, and reads each field through
 * Objeto's typed readers. Any violation stops parsing with a CampoInvalidoException that carries
 * the JSON path of the offending field, such as "$.apuracao[].creditos[].chave". The file parsers
 * also check that the ticket and taxpayer number in the body echo the request held in envio.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    internal static partial class RespostaAACBS
    {
        /// <summary>
        /// The only cdRetorno that carries DARF data; CodigoDarf accepts it only with HTTP 200, and
        /// the DARF parsers take their success branch only on an exact match.
        /// </summary>
        private const string DarfGerado = "DARF_GERADO";
        /// <summary>
        /// The one error code for which ErroDarf requires the dadosInvalidos array to be present.
        /// </summary>
        private const string DadosDeEntradaInvalidos = "DADOS_DE_ENTRADA_INVALIDOS";
        /// <summary>
        /// Accepted origem values, shared by credit items in Credito and debit items in Debito; any
        /// other value is rejected at that item's origem path.
        /// </summary>
        private static readonly HashSet<int> OrigensDebito = new HashSet<int> { 0, 20, 21, 22, 30, 31, 32, 50, 51, 52, 53, 54, 55 };
        /// <summary>
        /// Accepted documento values, also shared by Credito and Debito.
        /// </summary>
        private static readonly HashSet<int> DocumentosDebito = new HashSet<int> { 55, 57, 62, 63, 64, 65, 66, 67, 91, 92, 93, 94, 97 };
        /// <summary>
        /// Period as MM/yyyy with a month from 01 to 12, so "03/2025" passes while "3/2025" and
        /// "13/2025" fail. \A and \z anchor the whole string, so a trailing newline does not slip
        /// through as it could with $.
        /// </summary>
        private static readonly Regex PeriodoApuracao = new Regex(@"\A(0[1-9]|1[0-2])/[0-9]{4}\z", RegexOptions.CultureInvariant);

        /// <summary>
        /// Credit file. After the shared header checks, Ni is copied from the response itself,
        /// because with niCompleto true it may hold 8 or 14 digits. Only its first 8 digits are
        /// tied to envio.Cnpj.
        /// </summary>
        internal static RetBaixarArquivoRetorno ArquivoCreditos(JsonElement json, HttpStatusCode status, Xml.AACBS.BaixarArquivoRetorno envio)
        {
            Objeto objeto = CabecalhoArquivo(json, status, envio, true);
            RetArquivoCreditos arquivo = new RetArquivoCreditos
            {
                TiqueteSolicitacao = envio.TiqueteSolicitacao,
                Ni = objeto.Texto("ni"),
                NiConsumidor = DigitosArquivo(objeto, "niConsumidor", 11, 14),
                GeradoEmField = objeto.Instante("geradoEm"),
                Apuracao = objeto.Lista("apuracao", PeriodoCreditos),
            };
            return new RetBaixarArquivoRetorno { ArquivoCreditos = arquivo };
        }

        /// <summary>
        /// Payment file. Here ni must be exactly 8 digits equal to envio.Cnpj, so Ni is filled from
        /// envio.Cnpj, which holds the same text. Each apuracao entry is read by DataPagamentos.
        /// </summary>
        internal static RetBaixarArquivoRetorno ArquivoPagamentos(JsonElement json, HttpStatusCode status, Xml.AACBS.BaixarArquivoRetorno envio)
        {
            Objeto objeto = CabecalhoArquivo(json, status, envio, false);
            RetArquivoPagamentos arquivo = new RetArquivoPagamentos
            {
                TiqueteSolicitacao = envio.TiqueteSolicitacao,
                Ni = envio.Cnpj,
                NiConsumidor = DigitosArquivo(objeto, "niConsumidor", 11, 14),
                GeradoEmField = objeto.Instante("geradoEm"),
                Apuracao = objeto.Lista("apuracao", DataPagamentos),
            };
            return new RetBaixarArquivoRetorno { ArquivoPagamentos = arquivo };
        }

        /// <summary>
        /// Collection file, with the same header rules as ArquivoPagamentos; each apuracao entry is
        /// read by DataRecolhimentos.
        /// </summary>
        internal static RetBaixarArquivoRetorno ArquivoRecolhimentos(JsonElement json, HttpStatusCode status, Xml.AACBS.BaixarArquivoRetorno envio)
        {
            Objeto objeto = CabecalhoArquivo(json, status, envio, false);
            RetArquivoRecolhimentos arquivo = new RetArquivoRecolhimentos
            {
                TiqueteSolicitacao = envio.TiqueteSolicitacao,
                Ni = envio.Cnpj,
                NiConsumidor = DigitosArquivo(objeto, "niConsumidor", 11, 14),
                GeradoEmField = objeto.Instante("geradoEm"),
                Apuracao = objeto.Lista("apuracao", DataRecolhimentos),
            };
            return new RetBaixarArquivoRetorno { ArquivoRecolhimentos = arquivo };
        }

        /// <summary>
        /// Header check shared by the three typed file parsers; it returns the root Objeto so the
        /// caller can read the remaining fields. A non-200 status is rejected at "$" before the
        /// body is examined. niCompleto sets the allowed ni length: false allows only 8 digits,
        /// true allows 8 or 14.
        /// </summary>
        private static Objeto CabecalhoArquivo(JsonElement json, HttpStatusCode status, Xml.AACBS.BaixarArquivoRetorno envio, bool niCompleto = false)
        {
            if (status != HttpStatusCode.OK)
            {
                throw new CampoInvalidoException("$");
            }

            Objeto objeto = new Objeto(json, "$");
            objeto.Aceitar("tiqueteSolicitacao", "ni", "niConsumidor", "geradoEm", "apuracao");
            string tiquete = objeto.Texto("tiqueteSolicitacao");
            // The ticket must be non-empty and match the requested ticket exactly, using an
            // ordinal, case-sensitive comparison.
            if (tiquete.Length == 0 || !string.Equals(tiquete, envio.TiqueteSolicitacao, StringComparison.Ordinal))
            {
                throw objeto.Invalido("tiqueteSolicitacao");
            }
            // When tamanhoAlternativo is null, valor.Length != null is always true, so only the
            // 8-digit length passes. For a 14-digit value only the first 8 digits are compared:
            // "12345678000190" becomes "12345678", which must equal envio.Cnpj.
            if (!string.Equals(DigitosArquivo(objeto, "ni", 8, niCompleto ? 14 : (int?)null).Substring(0, 8), envio.Cnpj, StringComparison.Ordinal))
            {
                throw objeto.Invalido("ni");
            }
            return objeto;
        }

        /// <summary>
        /// Requires exactly tamanho or tamanhoAlternativo characters, each an ASCII '0' to '9'. The
        /// explicit range test excludes other Unicode digits that char.IsDigit would accept. The
        /// text is returned unchanged, leading zeros included.
        /// </summary>
        private static string DigitosArquivo(Objeto objeto, string nome, int tamanho, int? tamanhoAlternativo = null)
        {
            string valor = objeto.Texto(nome);
            if ((valor.Length != tamanho && valor.Length != tamanhoAlternativo) || valor.Any(c => c < '0' || c > '9'))
            {
                throw objeto.Invalido(nome);
            }
            return valor;
        }

        private static string ChaveArquivo(Objeto objeto, string nome)
        {
            string valor = objeto.Texto(nome);
            // Counts code points rather than UTF-16 units: the low half of each surrogate pair is
            // skipped, so a pair counts once toward the limit of 100. An empty key is rejected.
            if (valor.Length == 0 || valor.Count(c => !char.IsLowSurrogate(c)) > 100)
            {
                throw objeto.Invalido(nome);
            }
            return valor;
        }

        private static string PaArquivo(Objeto objeto)
        {
            string valor = objeto.Texto("pa");
            if (!PeriodoApuracao.IsMatch(valor))
            {
                throw objeto.Invalido("pa");
            }
            return valor;
        }

        private static string DataCivilArquivo(Objeto objeto, string nome)
        {
            string valor = objeto.Texto(nome);
            // Requires exact yyyy-MM-dd under the invariant culture, so "2025-02-30" and
            // "2025-2-01" both fail. It only validates: the original string is returned, not a
            // DateTime.
            if (!DateTime.TryParseExact(valor, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                throw objeto.Invalido(nome);
            }
            return valor;
        }

        /// <summary>
        /// Same as Objeto.Lista, except that an empty array is rejected at the list's own path.
        /// </summary>
        private static List<T> ListaObrigatoriaArquivo<T>(Objeto objeto, string nome, Func<Objeto, T> ler)
        {
            List<T> itens = objeto.Lista(nome, ler);
            if (itens.Count == 0)
            {
                throw objeto.Invalido(nome);
            }
            return itens;
        }

        private static int SequencialArquivo(Objeto objeto)
        {
            // Allows at most 8 digits, from 1 through 99999999, so zero and negative values fail.
            // Because InteiroDoSchema reads through NumeroExato, integral literals such as 1.0 or
            // 1e1 are also accepted.
            int sequencial = objeto.InteiroDoSchema("sequencial");
            if (sequencial < 1 || sequencial > 99999999)
            {
                throw objeto.Invalido("sequencial");
            }
            return sequencial;
        }

        /// <summary>
        /// One apuracao entry of the credit file: a valid pa and at least one credit.
        /// </summary>
        private static ApuracaoCreditos PeriodoCreditos(Objeto periodo)
        {
            periodo.Aceitar("pa", "creditos");
            return new ApuracaoCreditos
            {
                Pa = PaArquivo(periodo),
                Creditos = ListaObrigatoriaArquivo(periodo, "creditos", Credito),
            };
        }

        /// <summary>
        /// Reads origem and documento as integers first, so a non-integral or overlong literal
        /// fails at that field before set membership is checked.
        /// </summary>
        private static CreditoArquivo Credito(Objeto credito)
        {
            credito.Aceitar("origem", "documento", "chave", "emissao", "registro", "atualizacao", "cbs");
            int origem = credito.InteiroDoSchema("origem");
            int documento = credito.InteiroDoSchema("documento");
            if (!OrigensDebito.Contains(origem))
            {
                throw credito.Invalido("origem");
            }
            if (!DocumentosDebito.Contains(documento))
            {
                throw credito.Invalido("documento");
            }

            return new CreditoArquivo
            {
                Origem = origem,
                Documento = documento,
                Chave = ChaveArquivo(credito, "chave"),
                EmissaoField = credito.Instante("emissao"),
                RegistroField = credito.Instante("registro"),
                AtualizacaoField = credito.Instante("atualizacao"),
                Cbs = ValoresCredito(credito.Grupo("cbs")),
            };
        }

        /// <summary>
        /// apurado is required and excedente is null when absent; the apropriacao group is required
        /// and holds further nested groups.
        /// </summary>
        private static CbsCredito ValoresCredito(Objeto cbs)
        {
            cbs.Aceitar("excedente", "apurado", "apropriacao");
            return new CbsCredito
            {
                Excedente = cbs.ValorOpcional("excedente"),
                Apurado = cbs.Valor("apurado"),
                Apropriacao = Apropriacao(cbs.Grupo("apropriacao")),
            };
        }

        /// <summary>
        /// All five amounts are optional; utilizacao is a required nested group.
        /// </summary>
        private static ApropriacaoCredito Apropriacao(Objeto apropriacao)
        {
            apropriacao.Aceitar("inapropriavel", "suspenso", "prescrito", "aApropriar", "apropriado", "utilizacao");
            return new ApropriacaoCredito
            {
                Inapropriavel = apropriacao.ValorOpcional("inapropriavel"),
                Suspenso = apropriacao.ValorOpcional("suspenso"),
                Prescrito = apropriacao.ValorOpcional("prescrito"),
                AApropriar = apropriacao.ValorOpcional("aApropriar"),
                Apropriado = apropriacao.ValorOpcional("apropriado"),
                Utilizacao = Utilizacao(apropriacao.Grupo("utilizacao")),
            };
        }

        private static UtilizacaoCredito Utilizacao(Objeto utilizacao)
        {
            utilizacao.Aceitar("inutilizavel", "utilizado", "restabelecido", "naoUtilizado");
            // naoUtilizado is a required group inside utilizacao; within it, saldoCredor is
            // required and pedidoRessarcimento is optional.
            Objeto naoUtilizado = utilizacao.Grupo("naoUtilizado");
            naoUtilizado.Aceitar("saldoCredor", "pedidoRessarcimento");
            return new UtilizacaoCredito
            {
                Inutilizavel = utilizacao.ValorOpcional("inutilizavel"),
                Utilizado = utilizacao.ValorOpcional("utilizado"),
                Restabelecido = utilizacao.ValorOpcional("restabelecido"),
                NaoUtilizado = new NaoUtilizadoCredito
                {
                    SaldoCredor = naoUtilizado.Valor("saldoCredor"),
                    PedidoRessarcimento = naoUtilizado.ValorOpcional("pedidoRessarcimento"),
                },
            };
        }

        /// <summary>
        /// One apuracao entry of the payment file: dataArrecadacao as yyyy-MM-dd and a non-empty
        /// pagamentos list.
        /// </summary>
        private static ApuracaoPagamentos DataPagamentos(Objeto apuracao)
        {
            apuracao.Aceitar("dataArrecadacao", "pagamentos");
            return new ApuracaoPagamentos
            {
                DataArrecadacao = DataCivilArquivo(apuracao, "dataArrecadacao"),
                Pagamentos = ListaObrigatoriaArquivo(apuracao, "pagamentos", Pagamento),
            };
        }

        /// <summary>
        /// tipo decides which identifier the payment carries. Tipo 1 requires niAdquirente and
        /// rejects niContribuinte; tipo 2 does the reverse. The same flag is passed down to each
        /// composicao item.
        /// </summary>
        private static PagamentoArquivo Pagamento(Objeto pagamento)
        {
            pagamento.Aceitar("numeroDARF", "tipo", "niAdquirente", "niContribuinte", "composicao");
            int tipo = pagamento.InteiroDoSchema("tipo");
            if (tipo != 1 && tipo != 2)
            {
                throw pagamento.Invalido("tipo");
            }
            bool adquirente = tipo == 1;
            // Names the field that must be absent for this tipo; if it is present, the error is
            // reported at that field's own path.
            string forbidden = adquirente ? "niContribuinte" : "niAdquirente";
            if (pagamento.Tem(forbidden))
            {
                throw pagamento.Invalido(forbidden);
            }

            // Only the identifier for the chosen tipo is read, as 14 ASCII digits; the other
            // identifier stays null.
            return new PagamentoArquivo
            {
                NumeroDarf = DigitosArquivo(pagamento, "numeroDARF", 17),
                Tipo = tipo,
                NiAdquirente = adquirente ? DigitosArquivo(pagamento, "niAdquirente", 14) : null,
                NiContribuinte = adquirente ? null : DigitosArquivo(pagamento, "niContribuinte", 14),
                Composicao = ListaObrigatoriaArquivo(pagamento, "composicao", item => ComposicaoPagamento(item, adquirente)),
            };
        }

        /// <summary>
        /// For tipo 2 items, niContribuinte and chaveDFE are refused. For tipo 1 items both are
        /// optional and are validated when present.
        /// </summary>
        private static ComposicaoPagamentoArquivo ComposicaoPagamento(Objeto item, bool adquirente)
        {
            item.Aceitar("sequencial", "pa", "vencimento", "niContribuinte", "chaveDFE", "principal", "multa", "juros", "total");
            bool hasNi = item.Tem("niContribuinte");
            bool hasChave = item.Tem("chaveDFE");
            if (!adquirente && hasNi)
            {
                throw item.Invalido("niContribuinte");
            }
            if (!adquirente && hasChave)
            {
                throw item.Invalido("chaveDFE");
            }

            // Only tipo 1 items may give vencimento as an instant: a 'T' in the text routes it
            // through Instante, otherwise it must be yyyy-MM-dd. Tipo 2 items always go through
            // DataCivilArquivo, so "2025-03-10T00:00:00Z" fails there.
            bool instant = adquirente && item.Texto("vencimento").IndexOf('T') >= 0;
            return new ComposicaoPagamentoArquivo
            {
                Sequencial = SequencialArquivo(item),
                Pa = PaArquivo(item),
                Vencimento = instant ? item.Instante("vencimento") : DataCivilArquivo(item, "vencimento"),
                NiContribuinte = hasNi ? DigitosArquivo(item, "niContribuinte", 14) : null,
                ChaveDFe = hasChave ? ChaveArquivo(item, "chaveDFE") : null,
                Principal = item.Valor("principal"),
                Multa = item.Valor("multa"),
                Juros = item.Valor("juros"),
                Total = item.Valor("total"),
            };
        }

        /// <summary>
        /// Collection entries have the same outer shape as payment entries, but each item is read
        /// by Recolhimento.
        /// </summary>
        private static ApuracaoRecolhimentos DataRecolhimentos(Objeto apuracao)
        {
            apuracao.Aceitar("dataArrecadacao", "pagamentos");
            return new ApuracaoRecolhimentos
            {
                DataArrecadacao = DataCivilArquivo(apuracao, "dataArrecadacao"),
                Pagamentos = ListaObrigatoriaArquivo(apuracao, "pagamentos", Recolhimento),
            };
        }

        /// <summary>
        /// Only tipo 1 is accepted, and no niAdquirente or niContribuinte is read at this level.
        /// </summary>
        private static RecolhimentoArquivo Recolhimento(Objeto pagamento)
        {
            pagamento.Aceitar("numeroDARF", "tipo", "composicao");
            int tipo = pagamento.InteiroDoSchema("tipo");
            if (tipo != 1)
            {
                throw pagamento.Invalido("tipo");
            }

            return new RecolhimentoArquivo
            {
                NumeroDarf = DigitosArquivo(pagamento, "numeroDARF", 17),
                Tipo = tipo,
                Composicao = ListaObrigatoriaArquivo(pagamento, "composicao", ComposicaoRecolhimento),
            };
        }

        /// <summary>
        /// niFornecedor is required as 14 digits; chaveDFE is optional and checked with the same
        /// rules as other keys.
        /// </summary>
        private static ComposicaoRecolhimentoArquivo ComposicaoRecolhimento(Objeto item)
        {
            item.Aceitar("sequencial", "pa", "vencimento", "niFornecedor", "chaveDFE", "principal", "multa", "juros", "total");
            return new ComposicaoRecolhimentoArquivo
            {
                Sequencial = SequencialArquivo(item),
                Pa = PaArquivo(item),
                Vencimento = DataCivilArquivo(item, "vencimento"),
                NiFornecedor = DigitosArquivo(item, "niFornecedor", 14),
                ChaveDFe = item.Tem("chaveDFE") ? ChaveArquivo(item, "chaveDFE") : null,
                Principal = item.Valor("principal"),
                Multa = item.Valor("multa"),
                Juros = item.Valor("juros"),
                Total = item.Valor("total"),
            };
        }

        /// <summary>
        /// True for 4xx and 5xx codes, that is 400 through 599 inclusive.
        /// </summary>
        private static bool FalhaHttp(HttpStatusCode status)
        {
            return (int)status >= 400 && (int)status <= 599;
        }

        /// <summary>
        /// Accepts letters, digits and - . _ ~ + /, followed by optional trailing '=' padding. Once
        /// an '=' is seen, any other character fails. "abc+/==" passes, "ab=c" fails at 'c', and
        /// null or empty input fails.
        /// </summary>
        internal static bool TokenValido(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }
            bool paddingEncerrado = false;
            foreach (char c in token)
            {
                if (c == '=')
                {
                    paddingEncerrado = true;
                    continue;
                }
                if (paddingEncerrado || (c < 'A' || c > 'Z') && (c < 'a' || c > 'z') && (c < '0' || c > '9') && "-._~+/".IndexOf(c) < 0)
                {
                    return false;
                }
            }
            // Reached only when every character passed; this rejects tokens that start with '='
            // and are therefore made only of padding, such as "==".
            return token[0] != '=';
        }

        /// <summary>
        /// Accepts two shapes: an error object, which needs a 4xx or 5xx status, and a token
        /// object, which needs 200.
        /// </summary>
        internal static RetAutenticar Autenticacao(JsonElement json, HttpStatusCode status)
        {
            Objeto objeto = new Objeto(json, "$");
            // The presence of error selects the error shape; with a status outside 400 to 599 it
            // is reported at $.error.
            if (objeto.Tem("error"))
            {
                if (!FalhaHttp(status))
                {
                    throw objeto.Invalido("error");
                }
                objeto.Aceitar("error", "error_description", "error_uri");
                return new RetAutenticar
                {
                    Error = objeto.Texto("error"),
                    ErrorDescription = objeto.TextoOpcional("error_description"),
                    ErrorUri = objeto.TextoOpcional("error_uri"),
                };
            }

            // Without error, the status must be 200 and neither error_description nor error_uri
            // may appear; otherwise the whole body is rejected at "$".
            if (status != HttpStatusCode.OK || objeto.Tem("error_description") || objeto.Tem("error_uri"))
            {
                throw new CampoInvalidoException("$");
            }
            string accessToken = objeto.Texto("access_token");
            if (!TokenValido(accessToken))
            {
                throw objeto.Invalido("access_token");
            }

            string tokenType = objeto.Texto("token_type");
            // The comparison ignores case, so "bearer" passes and keeps its own spelling in
            // TokenType.
            if (!string.Equals(tokenType, "Bearer", StringComparison.OrdinalIgnoreCase))
            {
                throw objeto.Invalido("token_type");
            }

            // expires_in is optional. When it is absent, expiresIn is null and null <= 0 is false,
            // so only a present zero or negative value fails.
            int? expiresIn = objeto.Tem("expires_in") ? (int?)objeto.Inteiro("expires_in") : null;
            if (expiresIn <= 0)
            {
                throw objeto.Invalido("expires_in");
            }

            // scope may be missing, but it may not be an empty string.
            string scope = objeto.TextoOpcional("scope");
            if (scope != null && scope.Length == 0)
            {
                throw objeto.Invalido("scope");
            }

            return new RetAutenticar
            {
                AccessToken = accessToken,
                TokenType = tokenType,
                ExpiresIn = expiresIn,
                Scope = scope,
            };
        }

        /// <summary>
        /// 201 Created carries the ticket and tEASegundos, and a 4xx or 5xx carries codigoErro and
        /// mensagemErro. Any other status, 200 included, throws at "$".
        /// </summary>
        internal static RetConsultarDebitos Abertura(JsonElement json, HttpStatusCode status)
        {
            Objeto objeto = new Objeto(json, "$");
            if (status == HttpStatusCode.Created)
            {
                objeto.Aceitar("tiqueteSolicitacao", "tEASegundos");
                return new RetConsultarDebitos
                {
                    TiqueteSolicitacao = objeto.Texto("tiqueteSolicitacao"),
                    TEASegundos = objeto.Inteiro("tEASegundos"),
                };
            }
            if (!FalhaHttp(status))
            {
                throw new CampoInvalidoException("$");
            }
            objeto.Aceitar("codigoErro", "mensagemErro");
            return new RetConsultarDebitos
            {
                CodigoErro = objeto.Texto("codigoErro"),
                MensagemErro = objeto.Texto("mensagemErro"),
            };
        }

        /// <summary>
        /// situacao is read and mapped before the status is checked, so both an unknown state and a
        /// status mismatch are reported at $.situacao.
        /// </summary>
        internal static RetConsultarSituacaoSolicitacao Situacao(JsonElement json, HttpStatusCode status)
        {
            Objeto objeto = new Objeto(json, "$");
            RetConsultarSituacaoSolicitacao retorno = new RetConsultarSituacaoSolicitacao();
            switch (objeto.Texto("situacao"))
            {
                case "PENDENTE": retorno.Situacao = SituacaoSolicitacaoAACBS.Pendente; break;
                case "EM_PROCESSAMENTO": retorno.Situacao = SituacaoSolicitacaoAACBS.EmProcessamento; break;
                case "CONCLUIDA": retorno.Situacao = SituacaoSolicitacaoAACBS.Concluida; break;
                case "ERRO": retorno.Situacao = SituacaoSolicitacaoAACBS.Erro; break;
                case "EXPIRADA": retorno.Situacao = SituacaoSolicitacaoAACBS.Expirada; break;
                default: throw objeto.Invalido("situacao");
            }

            if (retorno.Situacao == SituacaoSolicitacaoAACBS.Erro || retorno.Situacao == SituacaoSolicitacaoAACBS.Expirada)
            {
                // ERRO and EXPIRADA may arrive with 200 or with a 4xx or 5xx status, and both must
                // carry codigoErro and mensagemErro.
                if (status != HttpStatusCode.OK && !FalhaHttp(status))
                {
                    throw objeto.Invalido("situacao");
                }
                objeto.Aceitar("situacao", "codigoErro", "mensagemErro");
                retorno.CodigoErro = objeto.Texto("codigoErro");
                retorno.MensagemErro = objeto.Texto("mensagemErro");
            }
            else
            {
                // The three other states require 200, and Aceitar is given only situacao.
                if (status != HttpStatusCode.OK)
                {
                    throw objeto.Invalido("situacao");
                }
                objeto.Aceitar("situacao");
            }
            return retorno;
        }

        /// <summary>
        /// A 200 returns the signed URL and a 4xx or 5xx returns the error pair; any other status
        /// throws at "$".
        /// </summary>
        internal static RetConsultarLinkDownload Link(JsonElement json, HttpStatusCode status)
        {
            Objeto objeto = new Objeto(json, "$");
            if (status == HttpStatusCode.OK)
            {
                objeto.Aceitar("urlAssinada", "urlAssinadaExpiraEm");
                string url = objeto.Texto("urlAssinada");
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !uri.IsWellFormedOriginalString() || uri.Scheme != Uri.UriSchemeHttps || uri.UserInfo.Length != 0 || uri.Fragment.Length != 0)
                {
                    throw objeto.Invalido("urlAssinada");
                }
                // urlAssinadaExpiraEm is optional; when present it is validated as an instant but
                // kept as text.
                return new RetConsultarLinkDownload
                {
                    UrlAssinada = url,
                    UrlAssinadaExpiraEmField = objeto.Tem("urlAssinadaExpiraEm") ? objeto.Instante("urlAssinadaExpiraEm") : null,
                };
            }
            if (!FalhaHttp(status))
            {
                throw new CampoInvalidoException("$");
            }
            objeto.Aceitar("codigoErro", "mensagemErro");
            return new RetConsultarLinkDownload { CodigoErro = objeto.Texto("codigoErro"), MensagemErro = objeto.Texto("mensagemErro") };
        }

        /// <summary>
        /// Dispatches on envio.TipoConsulta: the three typed parsers return directly, Debitos falls
        /// through to the inline parsing below, and any other value throws at "$".
        /// </summary>
        internal static RetBaixarArquivoRetorno Arquivo(JsonElement json, HttpStatusCode status, Xml.AACBS.BaixarArquivoRetorno envio)
        {
            switch (envio.TipoConsulta)
            {
                case TipoConsultaAACBS.Creditos:
                    return ArquivoCreditos(json, status, envio);
                case TipoConsultaAACBS.Pagamentos:
                    return ArquivoPagamentos(json, status, envio);
                case TipoConsultaAACBS.Recolhimentos:
                    return ArquivoRecolhimentos(json, status, envio);
                case TipoConsultaAACBS.Debitos:
                    break;
                default:
                    throw new CampoInvalidoException("$");
            }

            // The debit file applies its header checks inline: a status of 200 only, the ticket,
            // ni and niConsumidor.
            if (status != HttpStatusCode.OK)
            {
                throw new CampoInvalidoException("$");
            }

            Objeto objeto = new Objeto(json, "$");
            objeto.Aceitar("tiqueteSolicitacao", "ni", "niConsumidor", "geradoEm", "apuracao");
            string tiquete = objeto.Texto("tiqueteSolicitacao");
            string ni = objeto.Texto("ni");
            // String equality in C# is ordinal and case-sensitive.
            if (tiquete != envio.TiqueteSolicitacao)
            {
                throw objeto.Invalido("tiqueteSolicitacao");
            }
            // ni must be 8 or 14 ASCII digits and begin with envio.Cnpj. With an 8-character Cnpj,
            // an 8-digit or a 14-digit ni passes when its first 8 digits match.
            if ((ni.Length != 8 && ni.Length != 14) || ni.Any(c => c < '0' || c > '9') || !ni.StartsWith(envio.Cnpj, StringComparison.Ordinal))
            {
                throw objeto.Invalido("ni");
            }
            string niConsumidor = objeto.Texto("niConsumidor");
            if ((niConsumidor.Length != 11 && niConsumidor.Length != 14) || niConsumidor.Any(c => c < '0' || c > '9'))
            {
                throw objeto.Invalido("niConsumidor");
            }
            RetArquivoDebitos arquivo = new RetArquivoDebitos
            {
                TiqueteSolicitacao = tiquete,
                Ni = ni,
                NiConsumidor = niConsumidor,
                GeradoEmField = objeto.Instante("geradoEm"),
                Apuracao = objeto.Lista("apuracao", Periodo),
            };
            return new RetBaixarArquivoRetorno { ArquivoDebitos = arquivo };
        }

        /// <summary>
        /// Same rules as PeriodoCreditos: pa as MM/yyyy and at least one debit.
        /// </summary>
        private static ApuracaoDebitos Periodo(Objeto periodo)
        {
            periodo.Aceitar("pa", "debitos");
            string pa = periodo.Texto("pa");
            if (!PeriodoApuracao.IsMatch(pa))
            {
                throw periodo.Invalido("pa");
            }

            List<DebitoArquivo> debitos = periodo.Lista("debitos", Debito);
            if (debitos.Count == 0)
            {
                throw periodo.Invalido("debitos");
            }
            return new ApuracaoDebitos { Pa = pa, Debitos = debitos };
        }

        /// <summary>
        /// Uses the same origem, documento and chave rules as Credito. The cbs group is flat here:
        /// apurado and saldoDevedor are required, and the other five amounts are optional.
        /// </summary>
        private static DebitoArquivo Debito(Objeto debito)
        {
            debito.Aceitar("origem", "documento", "chave", "emissao", "registro", "atualizacao", "cbs");
            int origem = debito.InteiroDoSchema("origem");
            int documento = debito.InteiroDoSchema("documento");
            string chave = debito.Texto("chave");
            if (!OrigensDebito.Contains(origem))
            {
                throw debito.Invalido("origem");
            }
            if (!DocumentosDebito.Contains(documento))
            {
                throw debito.Invalido("documento");
            }
            if (chave.Length == 0 || chave.Count(c => !char.IsLowSurrogate(c)) > 100)
            {
                throw debito.Invalido("chave");
            }

            Objeto cbs = debito.Grupo("cbs");
            cbs.Aceitar("excedente", "apurado", "inexigivel", "suspenso", "pgtoAntecipado", "extinto", "saldoDevedor");
            return new DebitoArquivo
            {
                Origem = origem,
                Documento = documento,
                Chave = chave,
                EmissaoField = debito.Instante("emissao"),
                RegistroField = debito.Instante("registro"),
                AtualizacaoField = debito.Instante("atualizacao"),
                Cbs = new CbsDebito
                {
                    Excedente = cbs.ValorOpcional("excedente"),
                    Apurado = cbs.Valor("apurado"),
                    Inexigivel = cbs.ValorOpcional("inexigivel"),
                    Suspenso = cbs.ValorOpcional("suspenso"),
                    PgtoAntecipado = cbs.ValorOpcional("pgtoAntecipado"),
                    Extinto = cbs.ValorOpcional("extinto"),
                    SaldoDevedor = cbs.Valor("saldoDevedor"),
                },
            };
        }

        /// <summary>
        /// CodigoDarf first ties cdRetorno to the status. For any code other than DARF_GERADO, the
        /// result holds only the code, mensagem and dadosInvalidos. On success the darf and
        /// informacoesPagamento groups are required, exactly one of the two dates is filled, and
        /// the other stays null.
        /// </summary>
        internal static RetGerarDarfAdquirente DarfAdquirente(JsonElement json, HttpStatusCode status)
        {
            Objeto objeto = new Objeto(json, "$");
            string codigo = CodigoDarf(objeto, status);
            RetGerarDarfAdquirente retorno = new RetGerarDarfAdquirente { CdRetorno = codigo };
            if (codigo != DarfGerado)
            {
                var erro = ErroDarf(json, objeto, codigo);
                retorno.Mensagem = erro.Item1;
                retorno.DadosInvalidos = erro.Item2;
                return retorno;
            }

            Objeto dados = DadosDarf(objeto);
            Objeto pagamento = objeto.Grupo("informacoesPagamento");
            // Acquirer payment info carries only the principal and total amounts.
            pagamento.Aceitar("dataVencimento", "dataMaximaPagamento", "valorDarfPrincipal", "valorDarfTotal");
            var datas = DataPagamentoDarf(pagamento);
            retorno.Darf = new GerarDarfAdquirenteDadosDarf
            {
                ChavePIX = TextoDarf(dados, "chavePIX"),
                CodigoBarras = TextoDarf(dados, "codigoBarras"),
                LinkDarfPDF = LinkDarf(dados),
            };
            retorno.InformacoesPagamento = new GerarDarfAdquirenteInformacoesPagamento
            {
                DataMaximaPagamento = datas.Item1,
                DataVencimento = datas.Item2,
                ValorDarfPrincipal = pagamento.Valor("valorDarfPrincipal"),
                ValorDarfTotal = pagamento.Valor("valorDarfTotal"),
            };
            return retorno;
        }

        /// <summary>
        /// Same flow as DarfAdquirente, except that multa and juros are also required in
        /// informacoesPagamento.
        /// </summary>
        internal static RetGerarDarfContribuinte DarfContribuinte(JsonElement json, HttpStatusCode status)
        {
            Objeto objeto = new Objeto(json, "$");
            string codigo = CodigoDarf(objeto, status);
            RetGerarDarfContribuinte retorno = new RetGerarDarfContribuinte { CdRetorno = codigo };
            if (codigo != DarfGerado)
            {
                var erro = ErroDarf(json, objeto, codigo);
                retorno.Mensagem = erro.Item1;
                retorno.DadosInvalidos = erro.Item2;
                return retorno;
            }

            Objeto dados = DadosDarf(objeto);
            Objeto pagamento = objeto.Grupo("informacoesPagamento");
            pagamento.Aceitar("dataVencimento", "dataMaximaPagamento", "valorDarfPrincipal", "valorDarfMulta", "valorDarfJuros", "valorDarfTotal");
            var datas = DataPagamentoDarf(pagamento);
            retorno.Darf = new GerarDarfContribuinteDadosDarf
            {
                ChavePIX = TextoDarf(dados, "chavePIX"),
                CodigoBarras = TextoDarf(dados, "codigoBarras"),
                LinkDarfPDF = LinkDarf(dados),
            };
            retorno.InformacoesPagamento = new GerarDarfContribuinteInformacoesPagamento
            {
                DataMaximaPagamento = datas.Item1,
                DataVencimento = datas.Item2,
                ValorDarfPrincipal = pagamento.Valor("valorDarfPrincipal"),
                ValorDarfMulta = pagamento.Valor("valorDarfMulta"),
                ValorDarfJuros = pagamento.Valor("valorDarfJuros"),
                ValorDarfTotal = pagamento.Valor("valorDarfTotal"),
            };
            return retorno;
        }

        /// <summary>
        /// DARF_GERADO needs 200, while the four listed error codes accept 200 or a 4xx or 5xx
        /// status. Any other code, or a status that does not fit the code, is reported at
        /// $.cdRetorno.
        /// </summary>
        private static string CodigoDarf(Objeto objeto, HttpStatusCode status)
        {
            string codigo = objeto.Texto("cdRetorno");
            switch (codigo)
            {
                case DarfGerado:
                    if (status != HttpStatusCode.OK)
                    {
                        throw objeto.Invalido("cdRetorno");
                    }
                    break;
                case "DFE_NAO_ENCONTRADO":
                case "VALOR_PARCIAL_SUPERIOR_DFE":
                case "CNPJ_NAO_ADQUIRENTE":
                case DadosDeEntradaInvalidos:
                    if (status != HttpStatusCode.OK && !FalhaHttp(status))
                    {
                        throw objeto.Invalido("cdRetorno");
                    }
                    break;
                default:
                    throw objeto.Invalido("cdRetorno");
            }
            return codigo;
        }

        /// <summary>
        /// On the success path, the root passes cdRetorno, darf and informacoesPagamento to
        /// Aceitar. The darf group is required, and its three fields are read later by TextoDarf
        /// and LinkDarf.
        /// </summary>
        private static Objeto DadosDarf(Objeto objeto)
        {
            objeto.Aceitar("cdRetorno", "darf", "informacoesPagamento");
            Objeto dados = objeto.Grupo("darf");
            dados.Aceitar("chavePIX", "codigoBarras", "linkDarfPDF");
            return dados;
        }

        /// <summary>
        /// Like Objeto.Texto, except that an empty string is rejected.
        /// </summary>
        private static string TextoDarf(Objeto objeto, string nome)
        {
            string texto = objeto.Texto(nome);
            if (texto.Length == 0)
            {
                throw objeto.Invalido(nome);
            }
            return texto;
        }

        /// <summary>
        /// The text must be non-empty, parse as an absolute URI, and be well-formed as written; the
        /// original text is returned.
        /// </summary>
        private static string LinkDarf(Objeto objeto)
        {
            string url = TextoDarf(objeto, "linkDarfPDF");
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !uri.IsWellFormedOriginalString())
            {
                throw objeto.Invalido("linkDarfPDF");
            }
            return url;
        }

        /// <summary>
        /// Exactly one of dataMaximaPagamento and dataVencimento must appear; both or neither is
        /// reported at dataVencimento. The result is (maxima, vencimento) with the absent one null,
        /// so only dataVencimento "2025-04-30" gives (null, "2025-04-30").
        /// </summary>
        private static Tuple<string, string> DataPagamentoDarf(Objeto pagamento)
        {
            bool maxima = pagamento.Tem("dataMaximaPagamento");
            bool vencimento = pagamento.Tem("dataVencimento");
            if (maxima == vencimento)
            {
                throw pagamento.Invalido("dataVencimento");
            }
            string nome = maxima ? "dataMaximaPagamento" : "dataVencimento";
            string valor = pagamento.Texto(nome);
            if (!DateTime.TryParseExact(valor, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                throw pagamento.Invalido(nome);
            }
            return maxima ? Tuple.Create(valor, (string)null) : Tuple.Create((string)null, valor);
        }

        /// <summary>
        /// Returns mensagem and the dadosInvalidos list for a cdRetorno other than DARF_GERADO;
        /// mensagem must be non-empty.
        /// </summary>
        private static Tuple<string, List<string>> ErroDarf(JsonElement json, Objeto objeto, string codigo)
        {
            objeto.Aceitar("cdRetorno", "mensagem", "dadosInvalidos");
            string mensagem = TextoDarf(objeto, "mensagem");
            // Works on the raw root element, which is the same object that objeto wraps.
            if (!json.TryGetProperty("dadosInvalidos", out JsonElement elemento))
            {
                // The list may be absent for every code except DADOS_DE_ENTRADA_INVALIDOS, where
                // it is mandatory; when absent, the list result is null.
                if (codigo == DadosDeEntradaInvalidos)
                {
                    throw objeto.Invalido("dadosInvalidos");
                }
                return Tuple.Create(mensagem, (List<string>)null);
            }
            // When present, it must be a non-empty array, so null, an object or [] all fail.
            if (elemento.ValueKind != JsonValueKind.Array || elemento.GetArrayLength() == 0)
            {
                throw objeto.Invalido("dadosInvalidos");
            }

            List<string> dados = new List<string>();
            foreach (JsonElement item in elemento.EnumerateArray())
            {
                // Each entry must be a non-empty string of characters valid in XML, the same
                // character rule that Objeto.Texto applies. Failures use the path
                // dadosInvalidos[].
                if (item.ValueKind != JsonValueKind.String)
                {
                    throw objeto.Invalido("dadosInvalidos[]");
                }
                string texto;
                try { texto = XmlConvert.VerifyXmlChars(item.GetString()); }
                catch (XmlException) { throw objeto.Invalido("dadosInvalidos[]"); }
                catch (InvalidOperationException) { throw objeto.Invalido("dadosInvalidos[]"); }
                if (texto.Length == 0)
                {
                    throw objeto.Invalido("dadosInvalidos[]");
                }
                dados.Add(texto);
            }
            return Tuple.Create(mensagem, dados);
        }

        private sealed partial class Objeto
        {
            /// <summary>
            /// The wrapped element; the constructor ensures it is always of kind Object.
            /// </summary>
            private readonly JsonElement json;
            /// <summary>
            /// JSON path of this object: "$" at the root, extended by Grupo and Lista (for example
            /// "$.apuracao[].creditos[]"), and prefixed to each field name in Invalido.
            /// </summary>
            private readonly string caminho;

            /// <summary>
            /// Any element that is not an object, including an array item that is a string or null,
            /// is rejected at caminho itself.
            /// </summary>
            internal Objeto(JsonElement json, string caminho)
            {
                if (json.ValueKind != JsonValueKind.Object)
                {
                    throw new CampoInvalidoException(caminho);
                }
                this.json = json;
                this.caminho = caminho;
            }

            /// <summary>
            /// Returns the exception so the caller can throw it; the path is caminho, a dot and
            /// nome, for example "$.darf.linkDarfPDF".
            /// </summary>
            internal CampoInvalidoException Invalido(string nome)
            {
                return new CampoInvalidoException(caminho + "." + nome);
            }

            /// <summary>
            /// Asks Campo for a String element. VerifyXmlChars returns the same string or throws,
            /// and both its XmlException and any InvalidOperationException from GetString become an
            /// error at this field.
            /// </summary>
            internal string Texto(string nome)
            {
                JsonElement elemento = Campo(nome, JsonValueKind.String);
                try { return XmlConvert.VerifyXmlChars(elemento.GetString()); }
                catch (XmlException) { throw Invalido(nome); }
                catch (InvalidOperationException) { throw Invalido(nome); }
            }

            /// <summary>
            /// Returns null only when Tem reports the field absent; a present field still goes
            /// through all of Texto's checks.
            /// </summary>
            internal string TextoOpcional(string nome)
            {
                return Tem(nome) ? Texto(nome) : null;
            }

            /// <summary>
            /// Validates with AACBSFormat.ParseInstant, turning its FormatException into a field
            /// error, and returns the text unchanged rather than a parsed value.
            /// </summary>
            internal string Instante(string nome)
            {
                string valor = Texto(nome);
                try { AACBSFormat.ParseInstant(valor); }
                catch (System.FormatException) { throw Invalido(nome); }
                return valor;
            }

            /// <summary>
            /// Uses TryGetInt32, so the literal must fit in Int32. InteiroDoSchema, by contrast,
            /// reads through NumeroExato and also accepts exact forms such as 1.0 or 1e1.
            /// </summary>
            internal int Inteiro(string nome)
            {
                JsonElement elemento = Campo(nome, JsonValueKind.Number);
                if (!elemento.TryGetInt32(out int valor))
                {
                    throw Invalido(nome);
                }
                return valor;
            }

            /// <summary>
            /// Ten integer digits with no fraction can still exceed Int32 (9999999999, for
            /// example), so the range is checked before the cast; "2.0e0" yields 2.
            /// </summary>
            internal int InteiroDoSchema(string nome)
            {
                decimal valor = NumeroExato(nome, 10, 0);
                if (valor < int.MinValue || valor > int.MaxValue)
                {
                    throw Invalido(nome);
                }
                return (int)valor;
            }

            /// <summary>
            /// The named field must be an object, and the child path is caminho.nome, so errors
            /// inside read like "$.cbs.apurado".
            /// </summary>
            internal Objeto Grupo(string nome)
            {
                return new Objeto(Campo(nome, JsonValueKind.Object), caminho + "." + nome);
            }

            /// <summary>
            /// Items are read in order; each must be an object and gets the path caminho.nome[],
            /// without an index. An empty array yields an empty list; ListaObrigatoriaArquivo adds
            /// the non-empty rule.
            /// </summary>
            internal List<T> Lista<T>(string nome, Func<Objeto, T> ler)
            {
                List<T> retorno = new List<T>();
                foreach (JsonElement item in Campo(nome, JsonValueKind.Array).EnumerateArray())
                {
                    retorno.Add(ler(new Objeto(item, caminho + "." + nome + "[]")));
                }
                return retorno;
            }

            /// <summary>
            /// Money amounts: up to 16 integer digits and 2 decimal places, with no rounding.
            /// </summary>
            internal decimal Valor(string nome)
            {
                return NumeroExato(nome, 16, 2);
            }

            /// <summary>
            /// Digit limits are checked on the raw literal before converting, so excess precision
            /// is rejected instead of rounded. For "1.50e2": mantissa "1.50", 2 raw decimals,
            /// digits "150", significant "15", exponent 2, so casasDecimais = 2 - 2 - 1 = -1,
            /// giving 3 integer digits and 15 × 10 = 150.
            /// </summary>
            private decimal NumeroExato(string nome, int maxInteiras, int maxDecimais)
            {
                // Requires a JSON number and works on its raw text, so the limits apply to the
                // literal exactly as written.
                JsonElement elemento = Campo(nome, JsonValueKind.Number);
                string bruto = elemento.GetRawText();
                // A JSON number can only have a leading '-', so stripping it leaves the mantissa
                // and an optional exponent, split on e or E.
                string[] expoenteParts = bruto.TrimStart('-').Split('e', 'E');
                string mantissa = expoenteParts[0];
                int ponto = mantissa.IndexOf('.');
                int decimaisBrutos = ponto < 0 ? 0 : mantissa.Length - ponto - 1;
                // Leading zeros are dropped, so an all-zero mantissa such as "0.00" or "-0"
                // returns 0 before the exponent is even parsed.
                string digitos = mantissa.Replace(".", "").TrimStart('0');
                if (digitos.Length == 0)
                {
                    return 0;
                }
                // Trailing zeros carry no value: "12.30" gives digitos "1230" and significativos
                // "123".
                string significativos = digitos.TrimEnd('0');
                int expoente = 0;
                // AllowLeadingSign accepts "e+5" and "e-5"; an exponent outside Int32 fails the
                // parse and therefore the field.
                if (expoenteParts.Length > 1 && !int.TryParse(expoenteParts[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out expoente))
                {
                    throw Invalido(nome);
                }
                // long arithmetic keeps exponents near int.MinValue or int.MaxValue from
                // overflowing. For "-12.30": 2 raw decimals, exponent 0 and one trailing zero give
                // 1 decimal place and 3 - 1 = 2 integer digits, within the limits for Valor.
                long casasDecimais = decimaisBrutos - (long)expoente - (digitos.Length - significativos.Length);
                if (casasDecimais > maxDecimais || significativos.Length - casasDecimais > maxInteiras)
                {
                    throw Invalido(nome);
                }

                // Once the limits hold, significativos has at most maxInteiras + maxDecimais digits,
                // 18 for amounts, which fits in decimal.
                decimal unscaled = decimal.Parse(significativos, CultureInfo.InvariantCulture);
                // A negative casasDecimais means trailing zeros must be restored, so "15" with -1
                // becomes 150.
                for (; casasDecimais < 0; casasDecimais++)
                {
                    unscaled *= 10;
                }
                // A positive casasDecimais moves the decimal point left; dividing a decimal by 10
                // is exact at these sizes, so 123 with 1 becomes 12.3.
                for (; casasDecimais > 0; casasDecimais--)
                {
                    unscaled /= 10;
                }

                // The sign is restored last from the raw text, so "-12.30" ends as -12.3.
                return bruto[0] == '-' ? -unscaled : unscaled;
            }

            /// <summary>
            /// Returns null when the field is absent; a present value must still pass Valor's
            /// limits.
            /// </summary>
            internal decimal? ValorOpcional(string nome)
            {
                return Tem(nome) ? (decimal?)Valor(nome) : null;
            }
        }
    }
}
