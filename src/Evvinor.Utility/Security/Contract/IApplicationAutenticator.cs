/*
 * Declares an authenticator contract in which Authenticate turns BasicCredentials into an
 * AuthenticationToken and Unlock checks credentials as a bool. An AuthenticationKey can be
 * fetched, saved with a user name, or deleted. A TimeSpan timeout is exposed alongside these
 * calls.
 */
using Evvinor.Utility.Security.Utility;
using System;

namespace Evvinor.Utility.Security.Contract
{
    public interface IApplicationAutenticator
    {
        TimeSpan AuthenticationTimeout { get; }

        string GetIdentityName();

        AuthenticationKey GetAuthenticationKey();

        AuthenticationToken Authenticate(BasicCredentials credentials);

        bool Unlock(BasicCredentials credentials);

        void SaveAuthentication(AuthenticationKey key, string userName);

        void DeleteAuthentication();
    }
}
