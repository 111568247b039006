using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Evvinor.Gemini.Utility.Extender
{
    /// <summary>
    /// Objeto para extender as funcionalidades do botão
    /// </summary>
    internal static class ButtonExtender
    {
        /// <summary>
        /// Desabilitar o botão com timeout definido
        /// </summary>
        /// <param name="button">Botão trabalhado</param>
        /// <param name="timeSpan">Tempo de timeout para o botão</param>
        /// <param name="dispatcher">Objeto necessário para disparar a ação de timeout do botão</param>
        public static void DisableTimeout(this Button button, TimeSpan timeSpan, Dispatcher dispatcher)
        {
            //Bloquear o botão
            button.IsEnabled = false;

            //Cria uma tarefa para desbloquear o botão após o tempo definido
            Task.Delay(timeSpan).ContinueWith((task) => dispatcher.Invoke(() => button.IsEnabled = true));
        }
    }
}
