using System;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Security;
using Evvinor.Utility.Basic;
using Evvinor.Utility.Security.Contract;
using Evvinor.Utility.Security.Utility;
using Newtonsoft.Json;
using System.Configuration;
using Evvinor.Globalization;
using Evvinor.Exceptions;

namespace Evvinor.Utility.Web.Security.Basic
{
    /// <summary>
    /// Classe base para implementações de autenticação para controle de acesso Web.
    /// </summary>
    public abstract class WebAuthenticator : BasicAuthenticator, IApplicationAutenticator
    {
        /// <summary>
        /// Determina que a criação do cookie será via sockeck seguro.
        /// </summary>
        public readonly bool _transmitCookieUsingSecureSocketsLayer;
        
        /// <summary>
        /// Determina o tempo de validade da autenticação da aplicação web.
        /// </summary>
        public TimeSpan AuthenticationTimeout { get; } = TimeSpan.Parse(ConfigurationManager.AppSettings["AuthenticationTimeout"] ?? "24:00:00");

        /// <summary>
        /// Inicializa nova instancia do objeto <see cref="WebAuthenticator"/>.
        /// </summary>
        /// <param name="transmitCookieUsingSecureSocketsLayer">Determina que a criação do cookie será via sockeck seguro.</param>
        protected WebAuthenticator(bool transmitCookieUsingSecureSocketsLayer)
        {
            _transmitCookieUsingSecureSocketsLayer = transmitCookieUsingSecureSocketsLayer;
        }

        /// <summary>
        /// Retorna o nome do usuário ou razão social da empresa conectada.
        /// </summary>
        /// <returns></returns>
        public string GetIdentityName()
        {
            // Throws when the user is not signed in with forms authentication, so the cast below
            // always yields a FormsIdentity.
            var formsIdentity = GetIdentity(HttpContext.Current.User, true) as FormsIdentity;
            return formsIdentity.Name;
        }

        /// <summary>
        /// Autentica usuário.
        /// </summary>
        /// <param name="credentials">Credenciais do usuário.</param>
        /// <returns>Retorna o resultado da autenticação.</returns>
        public abstract AuthenticationToken Authenticate(BasicCredentials credentials);

        /// <summary>
        /// Desbloqueia acesso para o usuário.
        /// </summary>
        /// <param name="credentials">Credenciais para desbloqueio.</param>
        /// <returns>Retorna verdadeiro caso tenha desbloqueado.</returns>
        public abstract bool Unlock(BasicCredentials credentials);

        /// <summary>
        /// Retorna as informações da autenticação atual.
        /// </summary>
        /// <returns></returns>
        public AuthenticationKey GetAuthenticationKey()
        {
            // Depends on HttpContext.Current, so it only works on a thread that carries the
            // ASP.NET request context.
            return GetAuthenticationKey(HttpContext.Current.User);
        }

        /// <summary>
        /// Salva a autenticação.
        /// </summary>
        /// <param name="key">Informações da autenticação.</param>
        /// <param name="userName">Nome do usuário.</param>
        public virtual void SaveAuthentication(AuthenticationKey key, string userName)
        {
            // The key travels in the cookie ticket, so cookieless forms authentication cannot
            // carry it.
            if (FormsAuthentication.CookiesSupported == false)
            {
                throw new BasicException(InternalTranslationManager.Exception.Get("WebAuthenticator_Excecao001"));
            }

            if (key == null)
            {
                throw new BasicException(InternalTranslationManager.Exception.Get("WebAuthenticator_Excecao002"));
            }

            var dataKey = JsonConvert.SerializeObject(key);
            // Expiry comes from FormsAuthentication.Timeout, not AuthenticationTimeout; the ticket
            // is non-persistent, so the cookie is a session cookie.
            var authenticationTicket = new FormsAuthenticationTicket(1, userName, DateTime.Now, DateTime.Now.Add(FormsAuthentication.Timeout), false, dataKey, FormsAuthentication.FormsCookiePath);
            // The serialized key is encrypted together with the ticket, so a large key makes a
            // large cookie.
            var authenticationCookie = new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(authenticationTicket))
            {
                Secure = _transmitCookieUsingSecureSocketsLayer
            };

            HttpContext.Current.Response.Cookies.Add(authenticationCookie);
        }

        /// <summary>
        /// Excluí a autenticação.
        /// </summary>
        public void DeleteAuthentication()
        {
            // Clears the forms cookie but not the key cached in the execution storage for the
            // current request.
            FormsAuthentication.SignOut();
        }
    }
}
