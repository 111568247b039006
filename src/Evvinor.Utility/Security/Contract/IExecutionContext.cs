/*
 * Declares a disposable per-execution context that holds the current AuthenticationToken. It
 * carries API, culture and exception-handled flags, an invalidation flag and a read-only
 * identifier. Its role checks cover administrator, administrator-or-deployment and contractor
 * authentication, and Complete is separate from Dispose.
 */
using System;
using Evvinor.Utility.Security.Utility;

namespace Evvinor.Utility.Security.Contract
{
    public interface IExecutionContext : IDisposable
    {
        AuthenticationToken AuthenticationToken { get; }

        bool Api { get; set; }

        string CultureName { get; set; }

        bool ExceptionHandled { get; set; }

        bool IsAuthenticationInvalidated { get; set; }

        string ContextIdentifier { get; }

        string GetContract();

        string GetCultureName();

        bool IsAdministratorUserAuthenticated();

        bool IsAdministratorOrDeploymentUserAuthenticated();

        bool IsContractorUserAuthenticated();

        /// <summary>
        /// The only member here that changes AuthenticationToken, because that property has no
        /// setter.
        /// </summary>
        void SetAuthenticationToken(AuthenticationToken authenticationToken);

        void Complete();
    }
}
