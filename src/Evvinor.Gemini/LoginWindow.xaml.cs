/*
 * Runs the application's startup sign-in. When the window loads, it first tries to sign in with a
 * stored token. It falls back to an interactive username and password loop only when that attempt
 * ends with the server version confirmed as current. Both paths share the API client and the
 * nullable _versionOutdated flag: CheckVersion sets the flag, and the Loaded handler reads it to
 * decide whether credentials may be asked for. A successful sign-in opens a ManagerWindow, and
 * this window closes itself once either path finishes.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;
using Evvinor.Gemini.Utility.Basic;
using Evvinor.Gemini.Utility.Config;
using Evvinor.Gemini.Utility.Model;
using Evvinor.Globalization.Gemini.Basic;
using Evvinor.Model.Gemini.TransferObject;
using Evvinor.Utility.Security.Utility;
using Evvinor.Utility.Web.Basic.Api;

namespace Evvinor.Gemini
{
    public partial class LoginWindow : MetroWindow
    {
        /// <summary>
        /// Taken from WindowConfig and used for version checks, token sign-in and the credentials
        /// post.
        /// </summary>
        private readonly ApiClient _apiClient;
        /// <summary>
        /// Passed to the ManagerWindow opened after a token sign-in; the credentials path passes
        /// false instead.
        /// </summary>
        private readonly bool _mustShownManagerWindowOnTray;

        /// <summary>
        /// Null until a CheckVersion call finishes without being cancelled, then true when the
        /// check reported Outdated and false otherwise. It stays null if the user cancels the retry
        /// countdown during the first check, and that keeps the credentials prompt from opening.
        /// </summary>
        private bool? _versionOutdated = null;

        /// <summary>
        /// The parameterless constructor passes true for the tray flag.
        /// </summary>
        public LoginWindow() : this(true)
        {
        }

        public LoginWindow(bool mustShownManagerWindowOnTray)
        {
            WindowConfig.Configure(this);

            _apiClient = WindowConfig.GetApiClient();
            InitializeComponent();
            // Set after InitializeComponent, so this translated title replaces any title given in
            // the XAML; the login dialog also reuses it as its heading.
            Title = TranslationManager.Generic.Get("_productName");
            _mustShownManagerWindowOnTray = mustShownManagerWindowOnTray;
        }

        /// <summary>
        /// Asks whether to remove the stored token, with No focused by default, and deletes the
        /// token only on an affirmative answer. Used as the cancel action of the token retry
        /// countdown.
        /// </summary>
        private async Task AskToDeleteAuthToken()
        {
            if (await DialogManager.ShowMessageAsync(this,
                                                     TranslationManager.Generic.Get("Warning"),
                                                     TranslationManager.Message.Get("LoginWindow_Message007"),
                                                     MessageDialogStyle.AffirmativeAndNegative,
                                                     new MetroDialogSettings
                                                     {
                                                         DefaultButtonFocus = MessageDialogResult.Negative,
                                                         AffirmativeButtonText = TranslationManager.Generic.Get("Yes"),
                                                         NegativeButtonText = TranslationManager.Generic.Get("No")
                                                     }) == MessageDialogResult.Affirmative)
            { 
                LoginTokenHelper.Delete();
            }
        }

        /// <summary>
        /// Repeats the server version check while it reports Failed, with a 10-second cancellable
        /// countdown between tries. Returns false if a countdown is cancelled (leaving
        /// _versionOutdated unchanged) or if the result is Outdated, and returns true for any other
        /// result.
        /// </summary>
        private async Task<bool> CheckVersion()
        {
            CheckVersionResult result = CheckVersionResult.Success;

            do
            {
                result = await VersionHelper.Check(_apiClient);
                
                if (result == CheckVersionResult.Failed)
                {
                    // WaitDialogAsync returns true when the countdown runs out, so a false result
                    // means the user cancelled; no cancel action is passed here.
                    bool cancel = !await this.WaitDialogAsync("LoginWindow_Message005",
                                                              10,
                                                              null);

                    if (cancel)
                    {
                        return false;
                    }
                }
            }
            while (result == CheckVersionResult.Failed);

            // Only reached with a non-Failed result, so the flag is set only from a finished
            // check.
            _versionOutdated = result == CheckVersionResult.Outdated;

            return !_versionOutdated.Value;
        }

        /// <summary>
        /// Shows the login dialog again and again until sign-in succeeds, the user confirms
        /// quitting, or a repeated version check is outdated or cancelled. An error from any step
        /// is shown and the loop starts over.
        /// </summary>
        private async Task LoginFromCredentials()
        {
            // Counts passes through the loop; the first pass skips the version check because
            // LoginFromToken ran one just before this method is called.
            int attempt = 0;
            // Keeps the last typed username so the next dialog opens prefilled with it.
            string userName = null;

            while (true)
            {
                try
                {
                    // For example, attempt 1 goes straight to the dialog; attempts 2 and later
                    // re-run CheckVersion first, and a false result ends the loop without a
                    // sign-in.
                    if (++attempt > 1)
                    {
                        if (!(await CheckVersion()))
                        {
                            break;
                        }
                    }

                    LoginDialogData loginParameters = await DialogManager.ShowLoginAsync(this,
                                                                                         Title,
                                                                                         TranslationManager.Generic.Get("Authentication"),
                                                                                         new LoginDialogSettings
                                                                                         {
                                                                                             InitialUsername = userName,
                                                                                             UsernameWatermark = TranslationManager.Generic.Get("User"),
                                                                                             PasswordWatermark = TranslationManager.Generic.Get("Password"),
                                                                                             AffirmativeButtonText = TranslationManager.Generic.Get("Login"),
                                                                                             RememberCheckBoxVisibility = Visibility.Visible,
                                                                                             RememberCheckBoxText = TranslationManager.Generic.Get("KeepMeConnected")
                                                                                         });

                    // A null result is taken as the dialog being dismissed; if the user declines
                    // the quit question, the loop shows the login dialog again.
                    if (loginParameters is null)
                    {
                        bool quit = await DialogManager.ShowMessageAsync(this,
                                                                         TranslationManager.Generic.Get("Warning"),
                                                                         TranslationManager.Message.Get("LoginWindow_Message001"),
                                                                         MessageDialogStyle.AffirmativeAndNegative,
                                                                         new MetroDialogSettings
                                                                         {
                                                                             DefaultButtonFocus = MessageDialogResult.Negative,
                                                                             AffirmativeButtonText = TranslationManager.Generic.Get("Yes"),
                                                                             NegativeButtonText = TranslationManager.Generic.Get("No")
                                                                         }) == MessageDialogResult.Affirmative;

                        if (quit)
                        {
                            break;
                        }
                    }
                    else
                    {
                        userName = loginParameters.Username;

                        // An empty username or password is reported without contacting the server,
                        // and the loop then reopens the dialog.
                        if (string.IsNullOrEmpty(userName))
                        {
                            await this.ShowMessageAsync(TranslationManager.Generic.Get("Error"),
                                                        TranslationManager.Message.Get("LoginWindow_Message002"));
                        }
                        else if (string.IsNullOrEmpty(loginParameters.Password))
                        {
                            await this.ShowMessageAsync(TranslationManager.Generic.Get("Error"),
                                                        TranslationManager.Message.Get("LoginWindow_Message003"));
                        }
                        else
                        {
                            // The credentials are posted together with the workstation identifier
                            // and the application version.
                            WorkstationIdentification identification = WorkstationInfo.GetIdentification();

                            ApiRequestResponse<byte[]> loginResult = await _apiClient.Post<ApiUserCredentials, byte[]>("Api/Auth/Login",
                                                                                                                       new ApiUserCredentials
                                                                                                                       {
                                                                                                                           UserName = userName,
                                                                                                                           Password = loginParameters.Password,
                                                                                                                           InstanceIdentifier = identification.Identifier,
                                                                                                                           Version = WorkstationInfo.Version
                                                                                                                       });

                            // An unsuccessful response shows no message here; the loop reopens the
                            // dialog with the username kept.
                            if (loginResult.Success)
                            {
                                // The token is held in memory for this session in either case;
                                // KeepMeConnected decides whether it is also persisted, and
                                // leaving it unchecked removes any token saved earlier.
                                LoginTokenHelper.CurrentToken = loginResult.Value;

                                if (loginParameters.ShouldRemember)
                                {
                                    LoginTokenHelper.Save(loginResult.Value);
                                }
                                else
                                {
                                    LoginTokenHelper.TryDelete();
                                }

                                new ManagerWindow(false).Show();

                                break;
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException uae)
                {
                    // These this.ShowMessageAsync calls bind to the MetroWindowExtensions method,
                    // so each error is a dialog that closes itself after about ten seconds or when
                    // OK is pressed. UnauthorizedAccessException messages are shown as they are;
                    // any other exception gets the generic LoginWindow_Message004 text.
                    await this.ShowMessageAsync(TranslationManager.Generic.Get("Error"), uae.Message);
                }
                catch (Exception)
                {
                    await this.ShowMessageAsync(TranslationManager.Generic.Get("Error"),
                                                TranslationManager.Message.Get("LoginWindow_Message004"));
                }
            }
        }

        /// <summary>
        /// Retries token sign-in until it succeeds (true), or until a version check is outdated or
        /// cancelled, the token result is Failed or NoToken, or the user cancels the retry
        /// countdown (all false). Any other token result counts as retryable and shows a 10-second
        /// countdown; cancelling that countdown also offers to delete the stored token. Exceptions
        /// are shown and the loop retries, version check included.
        /// </summary>
        private async Task<bool> LoginFromToken()
        {
            bool result;

            while (true)
            {
                try
                {
                    if (!await CheckVersion())
                    {
                        result = false;
                        break;
                    }

                    WorkstationIdentification identification = WorkstationInfo.GetIdentification();
                    LoginFromTokenResult loginFromTokenResult = await LoginTokenHelper.Login(_apiClient, identification);

                    if (loginFromTokenResult == LoginFromTokenResult.Success)
                    {
                        result = true;
                        break;
                    }

                    // These results end the loop with _versionOutdated already set to false, which
                    // lets the Loaded handler go on to the credentials prompt.
                    if (loginFromTokenResult == LoginFromTokenResult.Failed ||
                        loginFromTokenResult == LoginFromTokenResult.NoToken)
                    {
                        result = false;
                        break;
                    }

                    bool shouldWait = await this.WaitDialogAsync("LoginWindow_Message004",
                                                                 10,
                                                                 async () => await AskToDeleteAuthToken());

                    if (!shouldWait)
                    {
                        result = false;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    await this.ShowMessageAsync(TranslationManager.Generic.Get("Error"), ex.Message);
                }
            }

            return result;
        }

        private async void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Called before any sign-in attempt, so it runs whichever path follows.
            WatchdogHelper.Ensure();

            bool loggedIn = await LoginFromToken();

            if (!loggedIn)
            {
                // For example: Outdated sets the flag to true, so no prompt is shown; a cancelled
                // first version check leaves it null, so no prompt is shown; NoToken leaves it
                // false, so the credentials loop runs.
                if (_versionOutdated.HasValue && !_versionOutdated.Value)
                {
                    await LoginFromCredentials();
                }
            }
            else
            {
                new ManagerWindow(_mustShownManagerWindowOnTray).Show();
            }

            // Reached on every path, after any ManagerWindow has been shown.
            Close();
        }
    }
}
