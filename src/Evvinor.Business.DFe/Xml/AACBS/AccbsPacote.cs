/*
 * Defines the XML shapes, all in one namespace, for credit, debit, payment and recolhimento
 * records and for the request messages that derive from AACBSBase. Decimal and instant values sit
 * in XmlIgnore properties. Public string "Field" properties carry them to and from XmlSerializer
 * through AACBSFormat. Records nest in a fixed chain: a credit holds CbsCredito, which holds
 * ApropriacaoCredito, then UtilizacaoCredito, then NaoUtilizadoCredito. Payment and recolhimento
 * batches hold lists of files, and each file holds a list of composition lines. The Order values
 * fix the element sequence in the written XML, and reading uses the same sequence.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Evvinor.Business.DFe.Servicos;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// One credit record. Every serialized member carries an Order from 0 to 6, and XmlSerializer
    /// requires this: once one element member of a type uses Order, all of them must.
    /// </summary>
    [XmlType(TypeName = "CreditoArquivoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class CreditoArquivo
    {
        [XmlElement("origem", Order = 0)]
        public int Origem { get; set; }
        [XmlElement("documento", Order = 1)]
        public int Documento { get; set; }
        [XmlElement("chave", Order = 2)]
        public string Chave { get; set; }
        /// <summary>
        /// Emissao has no storage of its own. The getter parses EmissaoField on every read, and the
        /// setter replaces it with FormatInstant's text. The string is therefore the single source
        /// of truth for both the serializer and callers.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset Emissao
        {
            get => AACBSFormat.ParseInstant(EmissaoField);
            set => EmissaoField = AACBSFormat.FormatInstant(value);
        }
        /// <summary>
        /// The serializer writes this string straight into the property and never parses it. Bad
        /// text only shows up when Emissao is read.
        /// </summary>
        [XmlElement("emissao", Order = 3)]
        public string EmissaoField { get; set; }
        /// <summary>
        /// Same pattern as Emissao, backed by RegistroField.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset Registro
        {
            get => AACBSFormat.ParseInstant(RegistroField);
            set => RegistroField = AACBSFormat.FormatInstant(value);
        }
        [XmlElement("registro", Order = 4)]
        public string RegistroField { get; set; }
        /// <summary>
        /// Same pattern as Emissao, backed by AtualizacaoField.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset Atualizacao
        {
            get => AACBSFormat.ParseInstant(AtualizacaoField);
            set => AtualizacaoField = AACBSFormat.FormatInstant(value);
        }
        [XmlElement("atualizacao", Order = 5)]
        public string AtualizacaoField { get; set; }
        /// <summary>
        /// Holds the CBS amounts for this credit. When it is null, the element is left out of the
        /// output.
        /// </summary>
        [XmlElement("cbs", Order = 6)]
        public CbsCredito Cbs { get; set; }
    }

    /// <summary>
    /// Here the decimals are the source of truth and the strings are computed from them, the
    /// reverse of the instant properties above. Apurado is the only amount that is not nullable.
    /// </summary>
    [XmlType(TypeName = "CbsCreditoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class CbsCredito
    {
        [XmlIgnore]
        public decimal? Excedente { get; set; }
        /// <summary>
        /// Returns null when Excedente has no value, and XmlSerializer omits an element whose
        /// string is null. When reading, a missing element means the setter is never called, so
        /// Excedente stays null.
        /// </summary>
        [XmlElement("excedente", Order = 0)]
        public string ExcedenteField
        {
            get => Excedente.HasValue ? AACBSFormat.FormatDecimal(Excedente.Value) : null;
            set => Excedente = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        /// <summary>
        /// Apurado is not nullable, so its element is always written. If the element is missing on
        /// read, Apurado keeps the decimal default of zero.
        /// </summary>
        [XmlIgnore]
        public decimal Apurado { get; set; }
        [XmlElement("apurado", Order = 1)]
        public string ApuradoField
        {
            get => AACBSFormat.FormatDecimal(Apurado);
            set => Apurado = AACBSFormat.ParseDecimal(value);
        }
        /// <summary>
        /// Next step in the nested credit chain.
        /// </summary>
        [XmlElement("apropriacao", Order = 2)]
        public ApropriacaoCredito Apropriacao { get; set; }
    }

    /// <summary>
    /// All five amounts are optional. Each one is written only when it has a value, at positions 0
    /// to 4, and the nested utilizacao element follows at position 5.
    /// </summary>
    [XmlType(TypeName = "ApropriacaoCreditoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class ApropriacaoCredito
    {
        [XmlIgnore]
        public decimal? Inapropriavel { get; set; }
        [XmlElement("inapropriavel", Order = 0)]
        public string InapropriavelField
        {
            get => Inapropriavel.HasValue ? AACBSFormat.FormatDecimal(Inapropriavel.Value) : null;
            set => Inapropriavel = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        [XmlIgnore]
        public decimal? Suspenso { get; set; }
        [XmlElement("suspenso", Order = 1)]
        public string SuspensoField
        {
            get => Suspenso.HasValue ? AACBSFormat.FormatDecimal(Suspenso.Value) : null;
            set => Suspenso = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        [XmlIgnore]
        public decimal? Prescrito { get; set; }
        [XmlElement("prescrito", Order = 2)]
        public string PrescritoField
        {
            get => Prescrito.HasValue ? AACBSFormat.FormatDecimal(Prescrito.Value) : null;
            set => Prescrito = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        /// <summary>
        /// AApropriar follows the same optional pattern. Its element name is "aApropriar", with a
        /// lowercase first letter.
        /// </summary>
        [XmlIgnore]
        public decimal? AApropriar { get; set; }
        [XmlElement("aApropriar", Order = 3)]
        public string AApropriarField
        {
            get => AApropriar.HasValue ? AACBSFormat.FormatDecimal(AApropriar.Value) : null;
            set => AApropriar = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        [XmlIgnore]
        public decimal? Apropriado { get; set; }
        [XmlElement("apropriado", Order = 4)]
        public string ApropriadoField
        {
            get => Apropriado.HasValue ? AACBSFormat.FormatDecimal(Apropriado.Value) : null;
            set => Apropriado = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        /// <summary>
        /// Nested usage breakdown. It is omitted when null.
        /// </summary>
        [XmlElement("utilizacao", Order = 5)]
        public UtilizacaoCredito Utilizacao { get; set; }
    }

    /// <summary>
    /// Three optional amounts, followed by the nested naoUtilizado element.
    /// </summary>
    [XmlType(TypeName = "UtilizacaoCreditoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class UtilizacaoCredito
    {
        [XmlIgnore]
        public decimal? Inutilizavel { get; set; }
        [XmlElement("inutilizavel", Order = 0)]
        public string InutilizavelField
        {
            get => Inutilizavel.HasValue ? AACBSFormat.FormatDecimal(Inutilizavel.Value) : null;
            set => Inutilizavel = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        [XmlIgnore]
        public decimal? Utilizado { get; set; }
        [XmlElement("utilizado", Order = 1)]
        public string UtilizadoField
        {
            get => Utilizado.HasValue ? AACBSFormat.FormatDecimal(Utilizado.Value) : null;
            set => Utilizado = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        [XmlIgnore]
        public decimal? Restabelecido { get; set; }
        [XmlElement("restabelecido", Order = 2)]
        public string RestabelecidoField
        {
            get => Restabelecido.HasValue ? AACBSFormat.FormatDecimal(Restabelecido.Value) : null;
            set => Restabelecido = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        /// <summary>
        /// Last level of the credit chain.
        /// </summary>
        [XmlElement("naoUtilizado", Order = 3)]
        public NaoUtilizadoCredito NaoUtilizado { get; set; }
    }

    /// <summary>
    /// SaldoCredor is always written, while PedidoRessarcimento appears only when it is set.
    /// </summary>
    [XmlType(TypeName = "NaoUtilizadoCreditoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class NaoUtilizadoCredito
    {
        /// <summary>
        /// This is not nullable, so a missing saldoCredor element reads back as zero.
        /// </summary>
        [XmlIgnore]
        public decimal SaldoCredor { get; set; }
        [XmlElement("saldoCredor", Order = 0)]
        public string SaldoCredorField
        {
            get => AACBSFormat.FormatDecimal(SaldoCredor);
            set => SaldoCredor = AACBSFormat.ParseDecimal(value);
        }
        [XmlIgnore]
        public decimal? PedidoRessarcimento { get; set; }
        [XmlElement("pedidoRessarcimento", Order = 1)]
        public string PedidoRessarcimentoField
        {
            get => PedidoRessarcimento.HasValue ? AACBSFormat.FormatDecimal(PedidoRessarcimento.Value) : null;
            set => PedidoRessarcimento = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
    }

    /// <summary>
    /// One batch of debit records. Pa is kept as raw text and is never parsed.
    /// </summary>
    [XmlType(TypeName = "ApuracaoDebitosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class ApuracaoDebitos
    {
        [XmlElement("pa", Order = 0)]
        public string Pa { get; set; }
        /// <summary>
        /// The list is wrapped in a "debitos" element, and each entry is written as "item". Because
        /// IsNullable is true, a null entry is written as an item with xsi:nil instead of being
        /// dropped. The list starts empty, so a batch with no debits still writes an empty wrapper.
        /// </summary>
        [XmlArray("debitos", Order = 1)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<DebitoArquivo> Debitos { get; set; } = new List<DebitoArquivo>();
    }

    /// <summary>
    /// Matches CreditoArquivo element for element. The only difference is that cbs holds CbsDebito.
    /// </summary>
    [XmlType(TypeName = "DebitoArquivoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class DebitoArquivo
    {
        [XmlElement("origem", Order = 0)]
        public int Origem { get; set; }
        [XmlElement("documento", Order = 1)]
        public int Documento { get; set; }
        [XmlElement("chave", Order = 2)]
        public string Chave { get; set; }
        /// <summary>
        /// Reads parse EmissaoField each time, and writes replace it. See the same pattern on
        /// CreditoArquivo.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset Emissao
        {
            get => AACBSFormat.ParseInstant(EmissaoField);
            set => EmissaoField = AACBSFormat.FormatInstant(value);
        }
        [XmlElement("emissao", Order = 3)]
        public string EmissaoField { get; set; }
        [XmlIgnore]
        public DateTimeOffset Registro
        {
            get => AACBSFormat.ParseInstant(RegistroField);
            set => RegistroField = AACBSFormat.FormatInstant(value);
        }
        [XmlElement("registro", Order = 4)]
        public string RegistroField { get; set; }
        [XmlIgnore]
        public DateTimeOffset Atualizacao
        {
            get => AACBSFormat.ParseInstant(AtualizacaoField);
            set => AtualizacaoField = AACBSFormat.FormatInstant(value);
        }
        [XmlElement("atualizacao", Order = 5)]
        public string AtualizacaoField { get; set; }
        [XmlElement("cbs", Order = 6)]
        public CbsDebito Cbs { get; set; }
    }

    /// <summary>
    /// Apurado and SaldoDevedor are always written. The other four amounts appear only when set.
    /// </summary>
    [XmlType(TypeName = "CbsDebitoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class CbsDebito
    {
        [XmlIgnore]
        public decimal? Excedente { get; set; }
        [XmlElement("excedente", Order = 0)]
        public string ExcedenteField
        {
            get => Excedente.HasValue ? AACBSFormat.FormatDecimal(Excedente.Value) : null;
            set => Excedente = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        [XmlIgnore]
        public decimal Apurado { get; set; }
        [XmlElement("apurado", Order = 1)]
        public string ApuradoField
        {
            get => AACBSFormat.FormatDecimal(Apurado);
            set => Apurado = AACBSFormat.ParseDecimal(value);
        }
        /// <summary>
        /// Optional amount. Null means no inexigivel element is written.
        /// </summary>
        [XmlIgnore]
        public decimal? Inexigivel { get; set; }
        [XmlElement("inexigivel", Order = 2)]
        public string InexigivelField
        {
            get => Inexigivel.HasValue ? AACBSFormat.FormatDecimal(Inexigivel.Value) : null;
            set => Inexigivel = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        [XmlIgnore]
        public decimal? Suspenso { get; set; }
        [XmlElement("suspenso", Order = 3)]
        public string SuspensoField
        {
            get => Suspenso.HasValue ? AACBSFormat.FormatDecimal(Suspenso.Value) : null;
            set => Suspenso = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        [XmlIgnore]
        public decimal? PgtoAntecipado { get; set; }
        [XmlElement("pgtoAntecipado", Order = 4)]
        public string PgtoAntecipadoField
        {
            get => PgtoAntecipado.HasValue ? AACBSFormat.FormatDecimal(PgtoAntecipado.Value) : null;
            set => PgtoAntecipado = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        [XmlIgnore]
        public decimal? Extinto { get; set; }
        [XmlElement("extinto", Order = 5)]
        public string ExtintoField
        {
            get => Extinto.HasValue ? AACBSFormat.FormatDecimal(Extinto.Value) : null;
            set => Extinto = value != null ? AACBSFormat.ParseDecimal(value) : (decimal?)null;
        }
        /// <summary>
        /// Always written. If the element is missing on read, SaldoDevedor stays at zero.
        /// </summary>
        [XmlIgnore]
        public decimal SaldoDevedor { get; set; }
        [XmlElement("saldoDevedor", Order = 6)]
        public string SaldoDevedorField
        {
            get => AACBSFormat.FormatDecimal(SaldoDevedor);
            set => SaldoDevedor = AACBSFormat.ParseDecimal(value);
        }
    }

    /// <summary>
    /// One batch of payment files. DataArrecadacao is raw text and is not parsed.
    /// </summary>
    [XmlType(TypeName = "ApuracaoPagamentosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class ApuracaoPagamentos
    {
        [XmlElement("dataArrecadacao", Order = 0)]
        public string DataArrecadacao { get; set; }
        /// <summary>
        /// The list is wrapped in "pagamentos" with one "item" per entry. A null entry is written
        /// as xsi:nil.
        /// </summary>
        [XmlArray("pagamentos", Order = 1)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<PagamentoArquivo> Pagamentos { get; set; } = new List<PagamentoArquivo>();
    }

    /// <summary>
    /// A single payment file. It carries both an acquirer and a contributor identifier, plus its
    /// composition lines.
    /// </summary>
    [XmlType(TypeName = "PagamentoArquivoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class PagamentoArquivo
    {
        [XmlElement("numeroDARF", Order = 0)]
        public string NumeroDarf { get; set; }
        [XmlElement("tipo", Order = 1)]
        public int Tipo { get; set; }
        [XmlElement("niAdquirente", Order = 2)]
        public string NiAdquirente { get; set; }
        [XmlElement("niContribuinte", Order = 3)]
        public string NiContribuinte { get; set; }
        /// <summary>
        /// Wrapped in "composicao". Like the other lists, it starts empty instead of null.
        /// </summary>
        [XmlArray("composicao", Order = 4)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<ComposicaoPagamentoArquivo> Composicao { get; set; } = new List<ComposicaoPagamentoArquivo>();
    }

    /// <summary>
    /// One composition line of a payment. The four amounts are not nullable, so they are always
    /// written, with zero as the default.
    /// </summary>
    [XmlType(TypeName = "ComposicaoPagamentoArquivoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class ComposicaoPagamentoArquivo
    {
        [XmlElement("sequencial", Order = 0)]
        public int Sequencial { get; set; }
        [XmlElement("pa", Order = 1)]
        public string Pa { get; set; }
        /// <summary>
        /// Kept as raw text because the value may or may not include a time part. See
        /// VencimentoInstante.
        /// </summary>
        [XmlElement("vencimento", Order = 2)]
        public string Vencimento { get; set; }
        /// <summary>
        /// Parses only when Vencimento contains a 'T'. A value with no 'T' gives null. A null
        /// Vencimento also gives null, because the lifted comparison of a null int with 0 is false.
        /// The result is computed on each read and is never serialized.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset? VencimentoInstante => Vencimento?.IndexOf('T') >= 0
            ? (DateTimeOffset?)AACBSFormat.ParseInstant(Vencimento) : null;
        [XmlElement("niContribuinte", Order = 3)]
        public string NiContribuinte { get; set; }
        [XmlElement("chaveDFE", Order = 4)]
        public string ChaveDFe { get; set; }
        /// <summary>
        /// The same string-backed decimal pattern applies to Multa, Juros and Total below. No rule
        /// in this type links Total to the other three.
        /// </summary>
        [XmlIgnore]
        public decimal Principal { get; set; }
        [XmlElement("principal", Order = 5)]
        public string PrincipalField
        {
            get => AACBSFormat.FormatDecimal(Principal);
            set => Principal = AACBSFormat.ParseDecimal(value);
        }
        [XmlIgnore]
        public decimal Multa { get; set; }
        [XmlElement("multa", Order = 6)]
        public string MultaField
        {
            get => AACBSFormat.FormatDecimal(Multa);
            set => Multa = AACBSFormat.ParseDecimal(value);
        }
        [XmlIgnore]
        public decimal Juros { get; set; }
        [XmlElement("juros", Order = 7)]
        public string JurosField
        {
            get => AACBSFormat.FormatDecimal(Juros);
            set => Juros = AACBSFormat.ParseDecimal(value);
        }
        [XmlIgnore]
        public decimal Total { get; set; }
        [XmlElement("total", Order = 8)]
        public string TotalField
        {
            get => AACBSFormat.FormatDecimal(Total);
            set => Total = AACBSFormat.ParseDecimal(value);
        }
    }

    /// <summary>
    /// Uses the same "dataArrecadacao" and "pagamentos" element names as ApuracaoPagamentos, but
    /// the items are RecolhimentoArquivo.
    /// </summary>
    [XmlType(TypeName = "ApuracaoRecolhimentosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class ApuracaoRecolhimentos
    {
        [XmlElement("dataArrecadacao", Order = 0)]
        public string DataArrecadacao { get; set; }
        [XmlArray("pagamentos", Order = 1)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<RecolhimentoArquivo> Pagamentos { get; set; } = new List<RecolhimentoArquivo>();
    }

    /// <summary>
    /// Compared with PagamentoArquivo, it has no niAdquirente or niContribuinte, so composicao
    /// moves up to position 2.
    /// </summary>
    [XmlType(TypeName = "RecolhimentoArquivoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class RecolhimentoArquivo
    {
        [XmlElement("numeroDARF", Order = 0)]
        public string NumeroDarf { get; set; }
        [XmlElement("tipo", Order = 1)]
        public int Tipo { get; set; }
        [XmlArray("composicao", Order = 2)]
        [XmlArrayItem("item", IsNullable = true)]
        public List<ComposicaoRecolhimentoArquivo> Composicao { get; set; } = new List<ComposicaoRecolhimentoArquivo>();
    }

    /// <summary>
    /// Same layout as ComposicaoPagamentoArquivo, except that niFornecedor takes the place of
    /// niContribuinte. It has no derived instant property.
    /// </summary>
    [XmlType(TypeName = "ComposicaoRecolhimentoArquivoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    public class ComposicaoRecolhimentoArquivo
    {
        [XmlElement("sequencial", Order = 0)]
        public int Sequencial { get; set; }
        [XmlElement("pa", Order = 1)]
        public string Pa { get; set; }
        [XmlElement("vencimento", Order = 2)]
        public string Vencimento { get; set; }
        [XmlElement("niFornecedor", Order = 3)]
        public string NiFornecedor { get; set; }
        [XmlElement("chaveDFE", Order = 4)]
        public string ChaveDFe { get; set; }
        [XmlIgnore]
        public decimal Principal { get; set; }
        [XmlElement("principal", Order = 5)]
        public string PrincipalField
        {
            get => AACBSFormat.FormatDecimal(Principal);
            set => Principal = AACBSFormat.ParseDecimal(value);
        }
        [XmlIgnore]
        public decimal Multa { get; set; }
        [XmlElement("multa", Order = 6)]
        public string MultaField
        {
            get => AACBSFormat.FormatDecimal(Multa);
            set => Multa = AACBSFormat.ParseDecimal(value);
        }
        [XmlIgnore]
        public decimal Juros { get; set; }
        [XmlElement("juros", Order = 7)]
        public string JurosField
        {
            get => AACBSFormat.FormatDecimal(Juros);
            set => Juros = AACBSFormat.ParseDecimal(value);
        }
        [XmlIgnore]
        public decimal Total { get; set; }
        [XmlElement("total", Order = 8)]
        public string TotalField
        {
            get => AACBSFormat.FormatDecimal(Total);
            set => Total = AACBSFormat.ParseDecimal(value);
        }
    }

    /// <summary>
    /// Root element "autenticar". It declares no members, so its content comes only from AACBSBase.
    /// </summary>
    [XmlType(TypeName = "AutenticarTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("autenticar", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    [Serializable]
    public class Autenticar : AACBSBase
    {
    }

    /// <summary>
    /// Request root for downloading a return file. Its members have no Order attribute, unlike the
    /// record types.
    /// </summary>
    [XmlType(TypeName = "BaixarArquivoRetornoTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("baixarArquivoRetorno", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    [Serializable]
    public class BaixarArquivoRetorno : AACBSBase
    {
        [XmlElement("tipoConsulta")]
        public TipoConsultaAACBS TipoConsulta { get; set; }

        /// <summary>
        /// This is XmlSerializer's ShouldSerialize convention. The tipoConsulta element is written
        /// only when the enum is not its zero value. When the element is missing on read, the
        /// property stays at default.
        /// </summary>
        public bool ShouldSerializeTipoConsulta() => TipoConsulta != default;

        [XmlElement("cnpj")]
        public string Cnpj { get; set; }

        [XmlElement("tiqueteSolicitacao")]
        public string TiqueteSolicitacao { get; set; }

        /// <summary>
        /// DataType "anyURI" gives the string the xs:anyURI type on the wire. The property itself
        /// stays a plain string.
        /// </summary>
        [XmlElement("urlAssinada", DataType = "anyURI")]
        public string UrlAssinada { get; set; }

        /// <summary>
        /// A nullable wrapper over UrlAssinadaExpiraEmField. A null string reads as null, and
        /// assigning null clears the string, which removes the element from the output.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset? UrlAssinadaExpiraEm
        {
            get => UrlAssinadaExpiraEmField != null ? (DateTimeOffset?)AACBSFormat.ParseInstant(UrlAssinadaExpiraEmField) : null;
            set => UrlAssinadaExpiraEmField = value.HasValue ? AACBSFormat.FormatInstant(value.Value) : null;
        }

        [XmlElement("urlAssinadaExpiraEm")]
        public string UrlAssinadaExpiraEmField { get; set; }
    }

    /// <summary>
    /// Root "consultarCreditos". It has the same cnpj and urlRetorno pair as ConsultarDebitos and
    /// ConsultarPagamentos, and only the root element name differs.
    /// </summary>
    [XmlType(TypeName = "ConsultarCreditosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("consultarCreditos", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    [Serializable]
    public class ConsultarCreditos : AACBSBase
    {
        [XmlElement("cnpj")]
        public string Cnpj { get; set; }

        [XmlElement("urlRetorno")]
        public string UrlRetorno { get; set; }
    }

    /// <summary>
    /// Root "consultarDebitos". It has the same two elements as ConsultarCreditos.
    /// </summary>
    [XmlType(TypeName = "ConsultarDebitosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("consultarDebitos", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    [Serializable]
    public class ConsultarDebitos : AACBSBase
    {
        [XmlElement("cnpj")]
        public string Cnpj { get; set; }

        [XmlElement("urlRetorno")]
        public string UrlRetorno { get; set; }
    }

    /// <summary>
    /// Carries only the tiqueteSolicitacao on top of what AACBSBase provides.
    /// </summary>
    [XmlType(TypeName = "ConsultarLinkDownloadTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("consultarLinkDownload", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    [Serializable]
    public class ConsultarLinkDownload : AACBSBase
    {
        [XmlElement("tiqueteSolicitacao")]
        public string TiqueteSolicitacao { get; set; }
    }

    /// <summary>
    /// Root "consultarPagamentos". It has the same two elements as ConsultarCreditos.
    /// </summary>
    [XmlType(TypeName = "ConsultarPagamentosTipo", Namespace = "http://www.evvinor.com.br/dfe/aacbs")]
    [XmlRoot("consultarPagamentos", Namespace = "http://www.evvinor.com.br/dfe/aacbs", IsNullable = false)]
    [Serializable]
    public class ConsultarPagamentos : AACBSBase
    {
        [XmlElement("cnpj")]
        public string Cnpj { get; set; }

        [XmlElement("urlRetorno")]
        public string UrlRetorno { get; set; }
    }
}
#pragma warning restore CS1591
