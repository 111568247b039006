using System;

namespace Evvinor.Exceptions
{
    /// <summary>
    /// Exceção básica das aplicações: a mensagem é guardada sem formatação e os parâmetros à parte,
    /// para que quem a mostra (ExceptionHelper.GetMessage) formate a mensagem com eles.
    /// </summary>
    public class BasicException : Exception
    {
        /// <summary>
        /// Parâmetros da mensagem.
        /// </summary>
        public object[] Parameters { get; }

        public BasicException()
        {
        }

        public BasicException(string message, params object[] parameters) : base(message)
        {
            Parameters = parameters;
        }
    }
}
