using System;
using System.Reflection;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Classe auxiliar para tratamento de reflexão em literais de texto.
    /// </summary>
    public static class StringRelectionHelper
    {
        /// <summary>
        /// Obtém em <see cref="Lazy{T}"/> do <see cref="MethodInfo"/> para o 
        /// método <see cref="string.Contains(string)"/>.
        /// </summary>
        public static readonly Lazy<MethodInfo> ContainsMethodInfo = 
            new Lazy<MethodInfo>(() => typeof(string).GetMethod("Contains", new[] { typeof(string) }));
    }
}
