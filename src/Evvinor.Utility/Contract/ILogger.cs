/*
 * Declares four Log overloads, which take a message, a message array, an exception, or metadata
 * with an exception.
 */
using System;

namespace Evvinor.Utility.Contract
{
    public interface ILogger
    {
        void Log(string message);

        void Log(string[] messages);

        void Log(Exception exception);

        void Log(string metadata, Exception exception);
    }
}
