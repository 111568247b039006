// Substituto do MahApps.Metro (pacote não servido): os diálogos que o Gemini (006) chama. Cada diálogo é
// um painel sobre a janela (também quando ela está oculta, aparecendo ao ser reexibida) e devolve o que o
// usuário escolheu.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult
    {
        Negative = 0,
        Affirmative = 1
    }

    public enum MessageDialogStyle
    {
        Affirmative = 0,
        AffirmativeAndNegative = 1
    }

    /// <summary>
    /// Configurações de um diálogo
    /// </summary>
    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";

        /// <summary>
        /// In this stub the default negative button text is "Cancelar", while MahApps.Metro
        /// defaults it to "Cancel".
        /// </summary>
        public string NegativeButtonText { get; set; } = "Cancelar";

        public MessageDialogResult DefaultButtonFocus { get; set; } = MessageDialogResult.Affirmative;

        /// <summary>
        /// Cancelado, o diálogo fecha como negativo
        /// </summary>
        public CancellationToken CancellationToken { get; set; }
    }

    /// <summary>
    /// Configurações do diálogo de login
    /// </summary>
    public class LoginDialogSettings : MetroDialogSettings
    {
        public LoginDialogSettings() => AffirmativeButtonText = "Login";

        public bool ShouldHideUsername { get; set; }

        public string InitialUsername { get; set; }

        public string UsernameWatermark { get; set; }

        public string PasswordWatermark { get; set; }

        public Visibility NegativeButtonVisibility { get; set; } = Visibility.Collapsed;

        public Visibility RememberCheckBoxVisibility { get; set; } = Visibility.Collapsed;

        public string RememberCheckBoxText { get; set; }
    }

    /// <summary>
    /// Dados informados no diálogo de login
    /// </summary>
    public class LoginDialogData
    {
        public string Username { get; internal set; }

        public string Password { get; internal set; }

        public bool ShouldRemember { get; internal set; }
    }

    /// <summary>
    /// Controle de um diálogo de progresso aberto; pode ser usado de qualquer thread
    /// </summary>
    public class ProgressDialogController
    {
        private readonly MetroWindow _window;
        private readonly DialogPanel _dialog;
        private readonly ProgressBar _progressBar;

        internal ProgressDialogController(MetroWindow window, DialogPanel dialog, ProgressBar progressBar)
        {
            _window = window;
            _dialog = dialog;
            _progressBar = progressBar;
        }

        /// <summary>
        /// Verdadeiro depois que o usuário aciona o botão de cancelar
        /// </summary>
        public bool IsCanceled { get; internal set; }

        public void SetIndeterminate() => _dialog.Dispatcher.Invoke(() => _progressBar.IsIndeterminate = true);

        public void SetMessage(string message) => _dialog.Dispatcher.Invoke(() => _dialog.Message.Text = message);

        public Task CloseAsync() => _dialog.Dispatcher.InvokeAsync(() => _window.RemoveDialog(_dialog)).Task;
    }

    /// <summary>
    /// Painel de um diálogo: fundo escurecido sobre a janela, título, mensagem, campos e botões
    /// </summary>
    internal sealed class DialogPanel : Border
    {
        internal readonly TextBlock Message;
        internal readonly StackPanel Fields = new StackPanel();
        internal readonly StackPanel Buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        internal DialogPanel(string title, string message)
        {
            Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0));

            var panel = new StackPanel { Background = Brushes.White, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = title, FontSize = 20, Margin = new Thickness(20, 10, 20, 5) });
            panel.Children.Add(Message = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(20, 5, 20, 5) });
            panel.Children.Add(Fields);
            panel.Children.Add(Buttons);
            Child = panel;
        }

        internal Button AddButton(string text, Action click)
        {
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(5, 10, 5, 10) };
            button.Click += (sender, e) => click();
            Buttons.Children.Add(button);
            return button;
        }

        internal T AddField<T>(string label, T field) where T : Control
        {
            if(!string.IsNullOrEmpty(label))
            {
                Fields.Children.Add(new TextBlock { Text = label, Margin = new Thickness(20, 5, 20, 0) });
            }

            field.Margin = new Thickness(20, 2, 20, 5);
            Fields.Children.Add(field);
            return field;
        }
    }

    /// <summary>
    /// Exibição dos diálogos sobre uma janela; chamado na thread da janela
    /// </summary>
    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();

            var dialog = new DialogPanel(title, message);
            var completion = new TaskCompletionSource<MessageDialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);

            void Close(MessageDialogResult result)
            {
                window.RemoveDialog(dialog);
                completion.TrySetResult(result);
            }

            var focused = dialog.AddButton(settings.AffirmativeButtonText, () => Close(MessageDialogResult.Affirmative));

            if(style == MessageDialogStyle.AffirmativeAndNegative)
            {
                var negative = dialog.AddButton(settings.NegativeButtonText, () => Close(MessageDialogResult.Negative));
                focused = settings.DefaultButtonFocus == MessageDialogResult.Negative ? negative : focused;
            }

            settings.CancellationToken.Register(() => window.Dispatcher.BeginInvoke(new Action(() => Close(MessageDialogResult.Negative))));
            window.AddDialog(dialog);
            focused.Focus();

            return completion.Task;
        }

        /// <summary>
        /// Diálogo de login; devolve nulo quando o usuário cancela (botão negativo ou Esc)
        /// </summary>
        public static Task<LoginDialogData> ShowLoginAsync(this MetroWindow window, string title, string message, LoginDialogSettings settings = null)
        {
            settings = settings ?? new LoginDialogSettings();

            var dialog = new DialogPanel(title, message);
            var completion = new TaskCompletionSource<LoginDialogData>(TaskCreationOptions.RunContinuationsAsynchronously);
            var userName = new TextBox { Text = settings.InitialUsername };
            var password = new PasswordBox();
            var remember = new CheckBox { Content = settings.RememberCheckBoxText, Visibility = settings.RememberCheckBoxVisibility };

            void Close(LoginDialogData result)
            {
                window.RemoveDialog(dialog);
                completion.TrySetResult(result);
            }

            if(!settings.ShouldHideUsername)
            {
                dialog.AddField(settings.UsernameWatermark, userName);
            }

            dialog.AddField(settings.PasswordWatermark, password);
            dialog.AddField(null, remember);

            var affirmative = dialog.AddButton(settings.AffirmativeButtonText, () => Close(new LoginDialogData
            {
                Username = settings.ShouldHideUsername ? null : userName.Text,
                Password = password.Password,
                ShouldRemember = remember.IsChecked == true
            }));
            affirmative.IsDefault = true;
            dialog.AddButton(settings.NegativeButtonText, () => Close(null)).Visibility = settings.NegativeButtonVisibility;
            dialog.KeyDown += (sender, e) =>
            {
                if(e.Key == Key.Escape)
                {
                    Close(null);
                }
            };

            window.AddDialog(dialog);
            (settings.ShouldHideUsername || !string.IsNullOrEmpty(settings.InitialUsername) ? (Control)password : userName).Focus();

            return completion.Task;
        }

        /// <summary>
        /// Diálogo de progresso; o botão de cancelar (quando cancelável) apenas marca o controle como cancelado
        /// </summary>
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message, bool isCancelable = false, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();

            var dialog = new DialogPanel(title, message);
            var progressBar = dialog.AddField(null, new ProgressBar { Height = 6 });
            var controller = new ProgressDialogController(window, dialog, progressBar);

            if(isCancelable)
            {
                dialog.AddButton(settings.NegativeButtonText, () => controller.IsCanceled = true);
            }

            settings.CancellationToken.Register(() => controller.IsCanceled = true);

            window.AddDialog(dialog);

            // This stub returns an already completed task right after adding the panel. In
            // MahApps.Metro the task completes only once the progress dialog has been shown.
            return Task.FromResult(controller);
        }
    }
}
