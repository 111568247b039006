using System.Security.Principal;
using Evvinor.Utility.Basic;
using Evvinor.Utility.Contract;
using Evvinor.Utility.Security.Utility;
using Newtonsoft.Json;
using System;
using System.Web.Security;
using Evvinor.Globalization;
using Evvinor.Exceptions;

namespace Evvinor.Utility.Web.Security.Basic
{
    /// <summary>
    /// Classe base para implementações de autenticação para controle de acesso.
    /// </summary>
    public abstract class BasicAuthenticator
    {
        /// <summary>
        /// Tipo de objeto
        /// para controle da autenticação.
        /// </summary>
        private static readonly Type AuthenticationKeyType = typeof(AuthenticationKey);

        /// <summary>
        /// Verifica se o <see cref="IPrincipal"/> é valido, e retorna o <see cref="IIdentity"/> de autenticação.
        /// </summary>
        /// <param name="securityInformation">Informações de segurança a serem verificadas.</param>
        /// <param name="throwException">Determina a geração de exception no caso da identificação ser inválida.</param>
        /// <returns>Identidade do usuário autenticado.</returns>
        protected IIdentity GetIdentity(IPrincipal securityInformation, bool throwException)
        {
            // Only an authenticated FormsIdentity counts; any other identity type falls through to
            // the null or exception path.
            if (securityInformation != null && securityInformation.Identity.IsAuthenticated)
            {
                if (securityInformation.Identity is FormsIdentity)
                {
                    return securityInformation.Identity;
                }
            }

            if (throwException)
            {
                throw new BasicException(InternalTranslationManager.Exception.Get("BasicAuthenticator_Excecao001"));
            }

            return null;
        }

        /// <summary>
        /// Retorna a informação de autenticação.
        /// </summary>
        /// <param name="securityInformation">Informação de segurança da aplicação.</param>
        /// <returns>Chave de autenticação.</returns>
        protected AuthenticationKey GetAuthenticationKey(IPrincipal securityInformation)
        {
            // Passing false makes a missing or non-forms identity yield null here instead of
            // throwing.
            var identity = GetIdentity(securityInformation, false);

            if (identity == null)
            {
                return null;
            }

            // The key is cached per execution under its Type, so the ticket JSON is deserialized
            // at most once while that storage lives.
            var storage = DependencyManager.Resolver.GetService<IExecutionStorage>();
            var authenticationKey = storage.Get<AuthenticationKey>(AuthenticationKeyType);
            if (authenticationKey == null)
            {
                var formsIdentity = identity as FormsIdentity;
                // With no user data the cached value stays null, so a later call in the same
                // execution finds null and tries the ticket again.
                if (formsIdentity.Ticket.UserData != null)
                {
                    // This must match the JSON written by SaveAuthentication; a type change breaks
                    // reading cookies issued earlier.
                    authenticationKey = JsonConvert.DeserializeObject<AuthenticationKey>(formsIdentity.Ticket.UserData);
                }
                storage.Set(AuthenticationKeyType, authenticationKey);
            }
            return authenticationKey;
        }


    }
}
