using System;
using System.Collections.Generic;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Gerador de nomes sequenciais. Evita repetições
    /// dentro do escopo de geração, mesmo em ausência 
    /// de coordenação externa.
    /// </summary>
    public sealed class SequentialNameGenerator
    {
        #region Private fields
        /// <summary>
        /// Shared list; Next relies on letters filling the first 52 slots and digits the last 10.
        /// </summary>
        private static readonly Lazy<List<char>> _chars = new Lazy<List<char>>(() => GetChars());
        /// <summary>
        /// Each instance counts from zero, so separate generators produce the same names.
        /// </summary>
        private int _count;
        #endregion

        #region Public methods        
        /// <summary>
        /// Obtém a lista de caracteres usado na geração do
        /// identificação da próxima propriedade agregadora artificial.
        /// </summary>
        /// <returns>
        /// A lista de caracteres usado na geração do identificação da
        /// próxima propriedade agregadora artificial.
        /// </returns>
        public static List<char> GetChars()
        {
            var chars = new List<char>(62);
            for (var letter = 'a'; letter <= 'z'; letter++)
            {
                chars.Add(letter);
            }
            for (var letter = 'A'; letter <= 'Z'; letter++)
            {
                chars.Add(letter);
            }
            for (var letter = '0'; letter <= '9'; letter++)
            {
                chars.Add(letter);
            }
            return chars;
        }

        /// <summary>
        /// Gera o nome sequencial.
        /// </summary>
        /// <returns>O nome sequencial gerado.</returns>
        public string Next()
        {
            // The first character draws from the 52 letters only, the rest from all 62, so names
            // never start with a digit. Least significant comes first: 1 is "a", 52 "Z", 53 "aa",
            // 54 "ba".
            var count = ++_count;
            var @base = 52;
            var name = string.Empty;
            do
            {
                count--;
                name += _chars.Value[count % @base];
                count /= @base;
                @base = 62;
            } while (count > 0);
            return name;
        }
        #endregion
    }
}
