using System;
using System.Threading;
using Evvinor.Utility.Basic;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Uma execução agendada
    /// </summary>
    /// <seealso cref="IDisposable" />
    public sealed class ScheduledExecutor : IDisposable
    {
        #region Fields

        /// <summary>
        /// Temporizador
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Ação
        /// </summary>
        private Action _action;

        /// <summary>
        /// Agendador
        /// </summary>
        private readonly Scheduler _scheduler;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="ScheduledExecutor" />
        /// </summary>
        /// <param name="action">A ação</param>
        /// <param name="scheduler">O agendador</param>
        public ScheduledExecutor(Action action, Scheduler scheduler)
        {
            _action = action;
            _scheduler = scheduler;

            // Created without a due time, so it does not fire until Resume sets one from the
            // scheduler.
            _timer = new Timer(Callback);
            Resume();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Parar o temporizador
        /// </summary>
        private void Stop() => _timer?.Change(int.MaxValue, int.MaxValue);

        /// <summary>
        /// Retoma o temporizador
        /// </summary>
        private void Resume()
        {
            // The same value is used as due time and period; Execute stops and re-arms the timer
            // each run, so the period only matters if an action outlives it.
            var time = _scheduler.Due();
            _timer?.Change(time, time);

            MemoryManager.ReleaseMemory();
        }

        /// <summary>
        /// Delegado para chamada do temporizador
        /// </summary>
        /// <param name="state">O estado</param>
        private void Callback(object state) => Execute();

        /// <summary>
        /// Executa a programação.
        /// </summary>
        internal void Execute()
        {
            // Stopping first keeps a slow action from overlapping the next tick; Resume in finally
            // re-arms even when the action throws, though the exception still propagates to the
            // timer thread.
            Stop();

            try
            {
                _action?.Invoke();
            }
            finally
            {
                Resume();
            }
        }

        /// <summary>
        /// Executa tarefas definidas pelo aplicativo associadas à liberação ou redefinição de recursos não gerenciados
        /// </summary>
        public void Dispose()
        {
            // Stop before Dispose so no tick fires between them; clearing _action makes a callback
            // already in flight do nothing.
            Stop();

            _timer?.Dispose();
            _timer = null;

            _action = null;

            MemoryManager.ReleaseMemory();
        }

        #endregion Methods
    }
}
