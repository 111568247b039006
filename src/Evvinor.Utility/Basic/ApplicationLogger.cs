/*
 * Wraps a caller-supplied delegate, so each Log call passes the message to it unchanged.
 */
using System;

namespace Evvinor.Utility.Basic
{
    public sealed class ApplicationLogger
    {
        private readonly Action<string> _action;

        public ApplicationLogger(Action<string> action)
        {
            _action = action;
        }

        public void Log(string message) => _action(message);
    }
}
