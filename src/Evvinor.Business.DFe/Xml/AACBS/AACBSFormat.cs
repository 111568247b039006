using System;
using System.Globalization;

namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Formatos do AACBS: instantes em ISO 8601 com fuso e valores com ponto decimal, sempre na
    /// cultura invariante.
    /// </summary>
    public static class AACBSFormat
    {
        /// <summary>
        /// Data-hora com frações opcionais e o fuso obrigatório, como "+03:00" ou "Z".
        /// </summary>
        private static readonly string[] FormatosInstante = { "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'" };

        /// <summary>
        /// Lê um instante; um texto sem fuso ou fora do formato lança FormatException.
        /// </summary>
        public static DateTimeOffset ParseInstant(string valor) =>
            DateTimeOffset.ParseExact(valor, FormatosInstante, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

        /// <summary>
        /// Escreve um instante com o seu fuso, por exemplo "2025-01-31T10:00:00-03:00".
        /// </summary>
        public static string FormatInstant(DateTimeOffset valor) =>
            valor.ToString(FormatosInstante[0], CultureInfo.InvariantCulture);

        /// <summary>
        /// Lê um valor com ponto decimal e sinal opcional, por exemplo "-1234.56".
        /// </summary>
        public static decimal ParseDecimal(string valor) =>
            decimal.Parse(valor, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);

        /// <summary>
        /// Escreve um valor com duas casas decimais, por exemplo "1234.50".
        /// </summary>
        public static string FormatDecimal(decimal valor) =>
            valor.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
