using System;

namespace Evvinor.Unidanfe.Exceptions
{
    /// <summary>
    /// Erro devolvido pela Unidanfe (DLL nativa, console ou monitor da fila)
    /// </summary>
    public class UnidanfeException : Exception
    {
        public UnidanfeException(string message) : base(message)
        {
        }
    }
}
