using System;
using System.Windows;

namespace Evvinor.WatchDogUpdater
{
    /// <summary>
    /// Início do atualizador: registra o log de exceções não tratadas e mostra a <see cref="MainWindow"/>.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            var app = new App();
            app.DispatcherUnhandledException += Log.DispatcherUnhandledException;
            app.Run(new MainWindow());
        }
    }
}
