using System.Collections.Generic;
using System.Linq.Expressions;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Define um predicado lambda que pode ser combinado com outros
    /// usando operadores lógicos. Cada parte armazena a expressão 
    /// (Lambda), o operador lógico e metadados como nome e descrições
    /// de tipo.
    /// </summary>
    public class LambdaPart
    {
        /// <summary>
        /// Stored as the untyped LambdaExpression, so parts built over different delegate types can
        /// share one list.
        /// </summary>
        public LambdaExpression Lambda { get; set; }

        public LogicalOperator Operator { get; set; }

        public string Name { get; set; }

        public Dictionary<string, string> TypeDescription { get; set; }
    }
}
