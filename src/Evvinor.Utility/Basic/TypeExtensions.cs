using System;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Extensões de tipos.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Retorna o tipo do dado: o tipo subjacente de um Nullable, ou o próprio tipo.
        /// </summary>
        public static Type GetDataType(this Type type) => Nullable.GetUnderlyingType(type) ?? type;

        /// <summary>
        /// Indica se o tipo aceita nulo.
        /// </summary>
        public static bool IsNullable(this Type type) => !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
    }
}
