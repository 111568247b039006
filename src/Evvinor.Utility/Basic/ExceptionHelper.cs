/*
 * Builds the text of an exception. A BasicException with parameters has them formatted into its
 * message template, and a TargetInvocationException is unwrapped recursively to its inner
 * exception. Example: template "O valor '{0}'" with parameter 5 yields "O valor '5'".
 */
using System;
using System.Reflection;
using Evvinor.Exceptions;

namespace Evvinor.Utility.Basic
{
    public static class ExceptionHelper
    {
        public static string GetMessage(Exception exception)
        {
            BasicException basicException = exception as BasicException;
            if (basicException != null && !basicException.Parameters.IsNullOrEmpty())
            {
                return string.Format(exception.Message, basicException.Parameters);
            }
            if (exception is TargetInvocationException && exception.InnerException != null)
            {
                return GetMessage(exception.InnerException);
            }
            return exception.Message;
        }
    }
}
