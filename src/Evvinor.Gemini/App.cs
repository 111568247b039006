using System;
using System.Configuration;
using System.Windows;
using Evvinor.Utility.Web.Basic.Api;

namespace Evvinor.Gemini
{
    /// <summary>
    /// Aplicação do Gemini
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Ponto de entrada: configura o endereço da WebApi e abre a janela de login, que abre a janela principal
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Every request URI is relative ("Api/..."), so the base address must end with a slash.
            ApiConfig.Configure(new Uri(ConfigurationManager.AppSettings["ApiBaseAddress"]));

            new App().Run(new LoginWindow());
        }
    }
}
