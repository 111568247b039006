// Substituto do Hardcodet.Wpf.TaskbarNotification (pacote não servido): o ícone de bandeja é o TaskbarIcon
// do H.NotifyIcon.Wpf, que mantém o namespace XAML http://www.hardcodet.net/taskbar; aqui ficam só o
// BalloonIcon e os balões que o Gemini (006) chama, repassados às notificações do H.NotifyIcon.
using H.NotifyIcon;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Ícone do balão (mesmos valores do <see cref="NotificationIcon"/>)
    /// </summary>
    public enum BalloonIcon
    {
        /// <summary>
        /// Sem ícone
        /// </summary>
        None = NotificationIcon.None
    }

    /// <summary>
    /// Balões do ícone de bandeja
    /// </summary>
    public static class TaskbarIconExtensions
    {
        /// <summary>
        /// Exibir um balão com título e mensagem; o ícone é criado antes, se ainda não existir (como no
        /// Hardcodet, onde ele existe desde a construção, antes de a janela terminar de carregar)
        /// </summary>
        public static void ShowBalloonTip(this TaskbarIcon taskbarIcon, string title, string message, BalloonIcon symbol)
        {
            if(!taskbarIcon.IsCreated)
            {
                taskbarIcon.ForceCreate(false);
            }

            taskbarIcon.ShowNotification(title, message, (NotificationIcon)symbol);
        }

        /// <summary>
        /// Ocultar o balão exibido
        /// </summary>
        public static void HideBalloonTip(this TaskbarIcon taskbarIcon)
        {
            if(taskbarIcon.IsCreated)
            {
                taskbarIcon.ClearNotifications();
            }
        }
    }
}
