using System;

namespace Evvinor.Exceptions
{
    /// <summary>
    /// Exceção lançada quando o XML de um serviço não pode ser validado ou não passa na validação.
    /// </summary>
    public class ValidarXMLException : Exception
    {
        public ValidarXMLException(string message) : base(message)
        {
        }
    }
}
