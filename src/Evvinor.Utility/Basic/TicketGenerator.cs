using System;
using System.Security.Cryptography;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Gerador de tíquetes.
    /// </summary>
    public static class TicketGenerator
    {
        private const string _chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// Gera um tíquete aleatoriamente, a partir dos caracteres
        /// definidos como válidos.
        /// </summary>
        /// <param name="length">Tamanho do tíquete que será gerado.</param>
        /// <param name="random">Gerador de números aleatórios usado na escolha dos caracteres.</param>
        /// <returns>O tíquete gerado aleatoriamente.</returns>
        public static string Generate(byte length,Random random)
        {
            var stringChars = new char[length];
            for (int i = 0; i < stringChars.Length; i++)
            {
                // The caller's Random sets the sequence, so two instances seeded alike give the
                // same tickets.
                stringChars[i] = _chars[random.Next(_chars.Length)];
            }
            return new string(stringChars);
        }

        /// <summary>
        /// Gera um tíquete aleatoriamente, a partir dos caracteres
        /// definidos como válidos.
        /// </summary>
        /// <param name="length">Tamanho do tíquete que será gerado.</param>
        /// <returns>O tíquete gerado aleatoriamente.</returns>
        public static string Generate(byte length)
        {
            // A length of zero gives an empty string.
            var stringChars = new char[length];
            // Uses the system cryptographic generator instead of a Random, disposed once the
            // ticket is built.
            using (var generator = RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];
                for (int i = 0; i < stringChars.Length; i++)
                {
                    generator.GetBytes(buffer);
                    // Each character uses four fresh random bytes read as an unsigned value, taken
                    // modulo 36.
                    stringChars[i] = _chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)_chars.Length)];
                }
            }
            return new string(stringChars);
        }
    }
}
