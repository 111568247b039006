/*
 * Coordinates sign-in, token lookup, locking and sign-out by combining two services. The
 * authentication store keeps tokens under a per-user key with a timeout, and the application
 * authenticator checks credentials and holds the caller's current key. Each sign-in issues a fresh
 * identifier, kept both in the token and in the caller's key. A lookup accepts a stored token only
 * when the two identifiers agree, so a newer sign-in for the same product, tenant and user makes
 * older keys fail. Tokens found during an execution are cached in the execution storage.
 */
using System;
using Evvinor.Exceptions;
using Evvinor.Globalization;
using Evvinor.Utility.Basic;
using Evvinor.Utility.Contract;
using Evvinor.Utility.Security.Contract;
using Evvinor.Utility.Security.Utility;

namespace Evvinor.Utility.Security.Basic
{
    public class AuthenticationOrchestrator
    {
        private readonly IAuthenticationStore _authenticationStore;
        private readonly IApplicationAutenticator _applicationAuthenticator;

        /// <summary>
        /// Both services are resolved once, when Instance is first read, so
        /// DependencyManager.Resolver must be configured by then.
        /// </summary>
        private AuthenticationOrchestrator()
        {
            _authenticationStore = DependencyManager.Resolver.GetService<IAuthenticationStore>();
            _applicationAuthenticator = DependencyManager.Resolver.GetService<IApplicationAutenticator>();
        }

        private static readonly Lazy<AuthenticationOrchestrator> _instance = new Lazy<AuthenticationOrchestrator>(() => new AuthenticationOrchestrator());
        public static AuthenticationOrchestrator Instance => _instance.Value;

        private static readonly Type AuthenticationTokenType = typeof(AuthenticationToken);

        private BasicCredentials GetBasicCredentials(SecretKey securityKey)
        {
            return new BasicCredentials
            {
                UserName = _applicationAuthenticator.GetIdentityName(),
                Password = securityKey.Password
            };
        }

        private void DeleteAuthentication(AuthenticationKey key)
        {
            if (key == null) { return; }
            _authenticationStore.Delete(key.GetUserKey());
            _applicationAuthenticator.DeleteAuthentication();
        }

        /// <summary>
        /// Deletes the old store entry and the caller's key, then stamps the token with the new
        /// identifier, saves it with the authenticator's timeout and hands the key back to the
        /// authenticator. The delete must come first, because the user key ignores the identifier
        /// and deleting afterwards would remove the new entry.
        /// </summary>
        private AuthenticationToken Authenticate(string userName, string productIdentifier, AuthenticationToken token)
        {
            var key = new AuthenticationKey
            {
                UserID = token.UserID,
                Identifier = Guid.NewGuid(),
                Product = productIdentifier,
                TenantIdentifier = token.TenantIdentifier
            };
            DeleteAuthentication(key);
            token.Key = key.Identifier;
            _authenticationStore.Save(key.GetUserKey(), token, _applicationAuthenticator.AuthenticationTimeout);
            _applicationAuthenticator.SaveAuthentication(key, userName);
            return token;
        }

        /// <summary>
        /// Example: a store token with Key G1 and a caller key with Identifier G1 is renewed and
        /// cached. If the caller still holds G1 but the store has G2 from a later sign-in, the
        /// result is null and the caller's authentication is removed.
        /// </summary>
        private AuthenticationToken GetAuthenticationToken(AuthenticationKey key)
        {
            var userKey = key.GetUserKey();
            var token = _authenticationStore.GetToken(userKey);
            if (token == null) { return null; }
            if (key.Identifier == token.Key)
            {
                // Deixa o token mais novo para melhorar a questão de desempenho quando o AuthenticationToken for desserializado diversas vezes.
                _authenticationStore.Renew(userKey, _applicationAuthenticator.AuthenticationTimeout);

                // Torna o token disponível para demais chamadas na mesma transação de maneira publica
                var executionStorage = DependencyManager.Resolver.GetService<IExecutionStorage>();
                executionStorage.Set(AuthenticationTokenType, token);
            }
            else
            {
                token = null;
                _applicationAuthenticator.DeleteAuthentication();
            }

            return token;
        }

        public AuthenticationToken GetAuthenticationToken()
        {
            var key = _applicationAuthenticator.GetAuthenticationKey();
            if (key == null) { return null; }
            // Recupera da memória o token caso tenha sido inserido no metodo Authenticate, pois pode ser que o AuthenticationStore pode ser mentiroso.
            // Quando o authenticationStore for um "Fake" sempre será desserializado do valor string.
            var executionStorage = DependencyManager.Resolver.GetService<IExecutionStorage>();
            return executionStorage.Get<AuthenticationToken>(AuthenticationTokenType) ?? GetAuthenticationToken(key);
        }

        public AuthenticationToken Reauthenticate(SecretKey securityKey, string productIdentifier)
        {
            // Signs in again as the current identity with the given password and issues a new
            // identifier, keeping the culture of the current token.
            return Authenticate(GetBasicCredentials(securityKey), productIdentifier, GetAuthenticationToken()?.CultureName);
        }

		/// <summary>
		/// Throws BasicException with a translated message for a blank product or when the
		/// authenticator returns no token; the culture name is set on the token before it is saved.
		/// </summary>
		public AuthenticationToken Authenticate(BasicCredentials credentials, String productIdentifier, string cultureName)
		{
			if (string.IsNullOrWhiteSpace(productIdentifier)) { throw new BasicException(InternalTranslationManager.Exception.Get("AuthenticationStore_Excecao001")); }

			var token = _applicationAuthenticator.Authenticate(credentials);
			if (token == null) { throw new BasicException(InternalTranslationManager.Exception.Get("AuthenticationStore_Excecao002")); }
            token.CultureName = cultureName;
            return Authenticate(credentials.UserName, productIdentifier, token);
        }

		/// <summary>
		/// Removes only the stored token and leaves the caller's key in place, so later store
		/// lookups find nothing; a token already cached in this execution's storage is still
		/// returned.
		/// </summary>
		public void Lock()
		{
			var key = _applicationAuthenticator.GetAuthenticationKey();
			if (key != null)
			{
				_authenticationStore.Delete(key.GetUserKey());
			}
		}

		/// <summary>
		/// Checking is left to the authenticator, using the current identity name with the given
		/// password.
		/// </summary>
		public bool Unlock(SecretKey securityKey)
		{
            var credentials = GetBasicCredentials(securityKey);
            return _applicationAuthenticator.Unlock(credentials);
		}

        /// <summary>
        /// Does nothing when the caller has no key.
        /// </summary>
        public void DeleteAuthentication()
        {
            var key = _applicationAuthenticator.GetAuthenticationKey();
            DeleteAuthentication(key);
        }

        /// <summary>
        /// Acts only for an authenticated administrator or deployment user, and only when the
        /// contract differs. The token is reissued under a new identifier for the same product, and
        /// IsAuthenticationInvalidated is set on the execution context.
        /// </summary>
        public void UpdateContract(string contract)
        {
            var executionContext = DependencyManager.Resolver.GetService<IExecutionContext>();
            if (executionContext == null || !executionContext.IsAdministratorOrDeploymentUserAuthenticated()) { return; }
            var token = GetAuthenticationToken();
            if (token == null) { throw new BasicException(InternalTranslationManager.Exception.Get("AuthenticationStore_Excecao002")); }
            if (token.Contract == contract) { return; }
            token.Contract = contract;
            var applicationAuthenticator = DependencyManager.Resolver.GetService<IApplicationAutenticator>();
            var key = applicationAuthenticator.GetAuthenticationKey();
            Authenticate(applicationAuthenticator.GetIdentityName(), key.Product, token);
            executionContext.IsAuthenticationInvalidated = true;
        }
    }
}
