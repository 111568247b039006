/*
 * Declares token storage under string keys: Save stores a token with a TimeSpan timeout, Renew
 * takes only a key and a new timeout, and GetToken reads a token back.
 */
using System;
using Evvinor.Utility.Security.Utility;

namespace Evvinor.Utility.Security.Contract
{
    public interface IAuthenticationStore
    {
        void Save(string key, AuthenticationToken token, TimeSpan timeout);

        void Renew(string key, TimeSpan timeout);

        void Delete(string key);

        AuthenticationToken GetToken(string userKey);
    }
}
