using System.Collections.Generic;
using System.Linq;

namespace Evvinor
{
    /// <summary>
    /// Extensões de sequências.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Indica se a sequência é nula ou não possui elementos.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();
    }
}
