using System;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Evvinor.Globalization.Gemini.Basic;
using Evvinor.Utility.Web.Basic.Api;

namespace Evvinor.Gemini.Utility.Config
{
    /// <summary>
    /// Objeto para carregar alguns recursos bases para as aplicações
    /// </summary>
    internal static class WindowConfig
    {
        #region Fields

        private static MetroWindow _window;

        private static ProgressDialogController _progress;

        private static CancellationTokenSource _messageCancelationToken;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Configurar algumas informações básicas a estação de trabalho
        /// </summary>
        /// <param name="window">Janela atual da estação</param>
        internal static void Configure(MetroWindow window)
        {
            // The CultureInfo app setting must hold a valid culture name; a missing or unknown
            // value throws here before the window is stored.
            var culture = CultureInfo.GetCultureInfo(ConfigurationManager.AppSettings.Get("CultureInfo"));

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // Default thread cultures also cover threads created later, such as timer and task
            // callbacks, so formatting matches the UI thread.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            _window = window;
            _window.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
        }

        /// <summary>
        /// Fechar quaisquer caixa de diálogo associada a janela de trabalho
        /// </summary>
        internal static void CloseAnyMessageOrProgressDiaglog()
        {
            // CloseAsync is not awaited, so the field is cleared before the dialog is actually
            // gone.
            _progress?.CloseAsync();
            _progress = null;

            _messageCancelationToken?.Cancel();
            _messageCancelationToken = null;
        }

        /// <summary>
        /// Retornar uma instância do ApiClient
        /// </summary>
        /// <param name="showSilentMessage">Ação a ser realizada caso a solicitação pedir para exibir a mensagem oculta/silencioso</param>
        /// <param name="processUnauthorizedRequest">Ação a ser realizada caso obter um erro não autorizado 401</param>
        /// <returns>Instância criada de acordo com os controles de exibição de carregamento e mensagem em modal/caixa de diálogo da estação</returns>
        internal static ApiClient GetApiClient(Action<string,string> showSilentMessage = null, Func<Task<bool>> processUnauthorizedRequest = null)
        {
            // Requests also finish on worker and timer threads, so the window and its dialogs are
            // reached through the window's dispatcher, and so is the 401 callback.
            return new ApiClient(
            // Show Progress dialog
            async (bool silent) =>
            {
                // Only one progress dialog at a time, and none while the window is hidden; silent
                // requests never show one.
                if (_progress == null && !silent && _window.Dispatcher.Invoke(() => _window.Visibility) != Visibility.Hidden)
                {
                    try
                    {
                        // ShowProgressAsync fails if another dialog is already open; the exception
                        // is swallowed so a request never fails because of the dialog.
                        _progress = await _window.Dispatcher.Invoke(() => _window.ShowProgressAsync(TranslationManager.Generic.Get(nameof(Translate.Generic.Wait)), TranslationManager.Message.Get(nameof(Translate.Message.WindowConfig_Message001))));
                        _progress.SetIndeterminate();
                    }
                    catch (Exception) { }
                }

                return true;
            },
            // Close Progress dialog
            async (bool silent) =>
            {
                // The same conditions as opening apply, so a silent request never closes a dialog
                // opened by a non-silent one.
                if (_progress != null && !silent && _window.Dispatcher.Invoke(() => _window.Visibility) != Visibility.Hidden)
                {
                    try { await _progress?.CloseAsync(); }
                    catch (Exception) { }

                    _progress = null;
                }

                return true;
            },
            // Show Message dialog
            async (string message, string details, bool silent, bool waitErrorDialog) =>
            {
                try
                {
                    // Exibir mensage de forma silenciosa, nneste caso via notificação
                    if (silent)
                    {
                        showSilentMessage?.Invoke(message, details);
                    }
                    else if (_messageCancelationToken == null && _window.Dispatcher.Invoke(() => _window.Visibility) != Visibility.Hidden)
                    {
                        _messageCancelationToken = new CancellationTokenSource();

                        // With waitErrorDialog the caller's await lasts until the user dismisses
                        // the dialog; otherwise the dialog is shown through the window dispatcher.
                        if (waitErrorDialog)
                        {
                            try
                            {
                                await _window.Dispatcher.Invoke(() => _window.ShowMessageAsync(
                                   TranslationManager.Generic.Get(nameof(Translate.Generic.Error)),
                                   message,
                                   settings: new MetroDialogSettings
                                   {
                                       CancellationToken = _messageCancelationToken.Token
                                   }));
                            }
                            finally { _messageCancelationToken = null; }
                        }
                        else
                        {
                            await _window.Dispatcher.Invoke(
                                async () =>
                                {
                                    try
                                    {
                                        await _window.ShowMessageAsync(
                                           TranslationManager.Generic.Get(nameof(Translate.Generic.Error)),
                                           message,
                                           settings: new MetroDialogSettings
                                           {
                                               CancellationToken = _messageCancelationToken.Token
                                           });
                                    }
                                    finally { _messageCancelationToken = null; } });
                        }
                    }
                }
                catch { }

                // Every callback reports true even when it swallowed an error, so dialog problems
                // never change the request outcome.
                return true;
            },
            // Executar quaisquer ações quando receber um erro não autorizado 401
            processUnauthorizedRequest == null ? null : () => _window.Dispatcher.Invoke(processUnauthorizedRequest));
        }

        #endregion Methods
    }
}
