using System;
using System.Net;

namespace Evvinor.Utility.Web.Basic.Api
{
    /// <summary>
    /// Classe estática que gerencia recursos para comunicação de API
    /// </summary>
    public static class ApiConfig
    {
        /// <summary>
        /// Contêiner de cookies
        /// </summary>
        public static CookieContainer CookieContainer { get; set; } = new CookieContainer();

        /// <summary>
        /// Stays null until Configure runs, so relative request URIs only work after it.
        /// </summary>
        private static Uri _baseAddress;

        /// <summary>
        /// URL da WebApi
        /// </summary>
        public static Uri BaseAddress
        {
            get { return _baseAddress; }
            set { _baseAddress = value; }
        }

        /// <summary>
        /// Configura URL da WebApi
        /// </summary>
        /// <param name="baseAddress">URL da WebApi</param>
        public static void Configure(Uri baseAddress)
        {
            BaseAddress = baseAddress;
        }

        /// <summary>
        /// Zera contêiner de cookies
        /// </summary>
        public static void ResetCookieContainer()
        {
            // This locks the old container and swaps the reference, so it does not stop other
            // threads from reading the property at the same moment.
            lock (CookieContainer)
            {
                // Drops every cookie held for the API, so later requests go out without the
                // earlier session cookies.
                CookieContainer = new CookieContainer();
            }
        }
    }
}
