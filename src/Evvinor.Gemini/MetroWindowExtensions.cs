/*
 * Adds two MetroWindow extension methods built on MahApps progress dialogs: a message box that
 * dismisses itself after about ten seconds, and a labelled countdown used before retries. Both
 * show an indeterminate, cancellable progress dialog, check its IsCanceled flag once per second,
 * close the dialog themselves, and report whether the user cancelled.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using Evvinor.Globalization.Gemini.Basic;

namespace Evvinor.Gemini
{
    public static class MetroWindowExtensions
    {
        /// <summary>
        /// Shows the message through ten one-second checks. The progress dialog's cancel button is
        /// relabelled OK, so pressing it takes the cancel path and returns
        /// (MessageDialogResult)(-1); letting the time run out returns Affirmative. A press is
        /// noticed at the next check, up to a second later. If the caller supplies a settings
        /// object, its NegativeButtonText is overwritten.
        /// </summary>
        public static async Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window,
                                                                       string title,
                                                                       string message,
                                                                       MetroDialogSettings settings = null)
        {
            if (settings is null)
            {
                settings = new MetroDialogSettings();
            }

            settings.NegativeButtonText = TranslationManager.Generic.Get("OK");

            var progressDialogController = await DialogManager.ShowProgressAsync(window,
                                                                                  title,
                                                                                  message,
                                                                                  true,
                                                                                  settings);

            progressDialogController.SetIndeterminate();

            for (int i = 0; i < 10; i++)
            {
                if (progressDialogController.IsCanceled)
                {
                    await progressDialogController.CloseAsync();

                    return (MessageDialogResult)(-1);
                }

                await Task.Delay(TimeSpan.FromSeconds(1));
            }

            await progressDialogController.CloseAsync();

            return MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// Shows a countdown from secondsToWait and returns true when it runs out, or false once
        /// the user cancels. The text joins the identified message with LoginWindow_Message008 and
        /// is filled by string.Format, with the remaining seconds as argument 0. With 0 seconds it
        /// makes one cancel check and no delay; with a negative value the loop does not run and the
        /// method returns true at once.
        /// </summary>
        public static async Task<bool> WaitDialogAsync(this MetroWindow window,
                                                       string messageIdentifier,
                                                       int secondsToWait,
                                                       Action cancelAction)
        {
            string message = $"{TranslationManager.Message.Get(messageIdentifier)} {TranslationManager.Message.Get("LoginWindow_Message008")}";
            ProgressDialogController progressDialogController = await DialogManager.ShowProgressAsync(window,
                                                                                                      TranslationManager.Generic.Get("Warning"),
                                                                                                      string.Format(message, secondsToWait),
                                                                                                      true,
                                                                                                      new MetroDialogSettings
                                                                                                      {
                                                                                                          NegativeButtonText = TranslationManager.Generic.Get("Cancel")
                                                                                                      });

            progressDialogController.SetIndeterminate();

            // The last pass only checks for a cancel made during the final second.
            for (int i = 0; i <= secondsToWait; i++)
            {
                if (progressDialogController.IsCanceled)
                {
                    await progressDialogController.CloseAsync();
                    // Called after the dialog has closed; as a plain Action, an async lambda
                    // passed here is started but not awaited before false is returned.
                    cancelAction?.Invoke();

                    return false;
                }

                // The message is refreshed after each delay with secondsToWait - i - 1, which is
                // evaluated after the delay; with 10 seconds it shows 10, then 9, ... 0.
                if (i < secondsToWait)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith((task) => progressDialogController.SetMessage(string.Format(message, (secondsToWait - i - 1))));
                }
            }

            await progressDialogController.CloseAsync();

            return true;
        }
    }
}
