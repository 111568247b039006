#if NETCOREAPP || NET
namespace System
{
    /// <summary>
    /// Extensões para tipos numéricos.
    /// </summary>
    public static class NumericExtensions
    {
        /// <summary>
        /// Para valores decimais, retorna o valor padrão caso o valor seja nulo ou igual a zero.
        /// </summary>
        public static decimal GetDefaultIfNullOrZero(this decimal? value, decimal? defaultValue) => (value ?? 0).GetDefaultIfNullOrZero(defaultValue);

        /// <summary>
        /// Para valores decimais, retorna o valor padrão caso o valor seja igual a zero.
        /// </summary>
        public static decimal GetDefaultIfNullOrZero(this decimal value, decimal? defaultValue) => value == 0 ? defaultValue ?? 0 : value;

        /// <summary>
        /// Para valores double, retorna o valor padrão caso o valor seja nulo ou igual a zero.
        /// </summary>
        public static double GetDefaultIfNullOrZero(this double? value, double? defaultValue) => (value ?? 0).GetDefaultIfNullOrZero(defaultValue);

        /// <summary>
        /// Para valores double, retorna o valor padrão caso o valor seja igual a zero.
        /// </summary>
        public static double GetDefaultIfNullOrZero(this double value, double? defaultValue) => value == 0 ? defaultValue ?? 0 : value;

        /// <summary>
        /// Para valores long, retorna o valor padrão caso o valor seja nulo ou igual a zero.
        /// </summary>
        public static long GetDefaultIfNullOrZero(this long? value, long? defaultValue) => (value ?? 0).GetDefaultIfNullOrZero(defaultValue);

        /// <summary>
        /// Para valores long, retorna o valor padrão caso o valor seja igual a zero.
        /// </summary>
        public static long GetDefaultIfNullOrZero(this long value, long? defaultValue) => value == 0 ? defaultValue ?? 0 : value;

        /// <summary>
        /// Para valores int, retorna o valor padrão caso o valor seja nulo ou igual a zero.
        /// </summary>
        public static int GetDefaultIfNullOrZero(this int? value, int? defaultValue) => (value ?? 0).GetDefaultIfNullOrZero(defaultValue);

        /// <summary>
        /// Para valores int, retorna o valor padrão caso o valor seja igual a zero.
        /// </summary>
        public static int GetDefaultIfNullOrZero(this int value, int? defaultValue) => value == 0 ? defaultValue ?? 0 : value;
    }
}
#endif
