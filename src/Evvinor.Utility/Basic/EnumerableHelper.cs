/*
 * Caches, on first use, the first public static Queryable method named Where that reflection
 * lists; it is an open generic method definition.
 */
using System;
using System.Reflection;
using System.Linq;

namespace Evvinor.Utility.Basic
{
    public static class EnumerableHelper
    {
        public static readonly Lazy<MethodInfo> WhereMethod = new Lazy<MethodInfo>(() => typeof(Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static).First(metodo => metodo.Name.Equals("Where", StringComparison.InvariantCultureIgnoreCase)));
    }
}
