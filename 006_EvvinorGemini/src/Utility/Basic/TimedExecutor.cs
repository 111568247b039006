using System;
using System.Threading;
using System.Windows.Threading;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Representa um objeto para Executar uma ação em um Temporizador
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public class TimedExecutor : IDisposable
    {
        #region Fields

        /// <summary>
        /// Ação
        /// </summary>
        protected Action _action;

        /// <summary>
        /// Temporizador
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Período de tempo
        /// </summary>
        private TimeSpan? _period;

        /// <summary>
        /// Tempo inicial
        /// </summary>
        private TimeSpan _dueTime;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="TimedExecutor" />
        /// </summary>
        /// <param name="action">A ação</param>
        public TimedExecutor(Action action) : this(action, TimeSpan.MaxValue) { }

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="TimedExecutor" />
        /// </summary>
        /// <param name="action">A ação</param>
        /// <param name="period">O período de tempo</param>
        public TimedExecutor(Action action, TimeSpan period) : this(action, period, period) { }

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="TimedExecutor" />
        /// </summary>
        /// <param name="action">A ação</param>
        /// <param name="dueTime">O tempo inicial</param>
        /// <param name="period">O período de tempo</param>
        public TimedExecutor(Action action, TimeSpan dueTime, TimeSpan period)
        {
            _action = action;
            _dueTime = dueTime;
            // Any TimeSpan is within MinValue and MaxValue, so _period is always set. With the
            // single-argument constructor, MaxValue exceeds the Timer limit of about 49.7 days.
            _period = (period <= TimeSpan.MaxValue && period >= TimeSpan.MinValue) ? period : default(TimeSpan?);

            _timer = new Timer(Callback);
            Resume();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Para o temporizador
        /// </summary>
        private void Stop() => _timer?.Change(int.MaxValue, int.MaxValue);

        /// <summary>
        /// Retoma o temporizador
        /// </summary>
        private void Resume() => _timer.Change(_dueTime, _period ?? TimeSpan.Zero);

        /// <summary>
        /// Delegado para chamada do temporizador
        /// </summary>
        /// <param name="state">O estado</param>
        protected virtual void Callback(object state) => _action?.Invoke();

        #endregion Methods

        #region IDisposable Members

        /// <summary>
        /// Executa tarefas definidas pelo aplicativo associadas à liberação ou redefinição de recursos não gerenciados
        /// </summary>
        public virtual void Dispose()
        {
            Stop();

            _timer?.Dispose();
            _timer = null;

            _action = null;
        }

        #endregion IDisposable Members
    }

    /// <summary>
    /// Representa um objeto para Executar uma ação em um Temporizador e controlar o Dispatcher
    /// </summary>
    /// <seealso cref="Evvinor.Gemini.Utility.Basic.TimedExecutor" />
    public class DispatcherTimedExecutor : TimedExecutor
    {
        #region Fields

        /// <summary>
        /// Prioridade do dispatcher
        /// </summary>
        private Dispatcher _dispatcher;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DispatcherTimedExecutor" />
        /// </summary>
        /// <param name="action">A ação</param>
        public DispatcherTimedExecutor(Action action) : this(action, TimeSpan.MaxValue) { }

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DispatcherTimedExecutor" />
        /// </summary>
        /// <param name="action">A ação</param>
        /// <param name="period">O período de tempo</param>
        public DispatcherTimedExecutor(Action action, TimeSpan period) : this(action, period, period) { }

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DispatcherTimedExecutor" />
        /// </summary>
        /// <param name="action">A ação</param>
        /// <param name="dueTime">O tempo inicial</param>
        /// <param name="period">O período de tempo</param>
        public DispatcherTimedExecutor(Action action, TimeSpan dueTime, TimeSpan period) : base(action, dueTime, period) => _dispatcher = Dispatcher.CurrentDispatcher;

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Delegado para chamada do temporizador
        /// </summary>
        /// <param name="state">O estado</param>
        protected override void Callback(object state)
        {
            DispatcherOperationCallback TimerHandler = delegate
            {
                _action?.Invoke();
                return default;
            };

            // BeginInvoke queues and returns at once, so slow actions pile up on the dispatcher
            // rather than blocking the timer; after Dispose the null dispatcher skips the call.
            _dispatcher?.BeginInvoke(DispatcherPriority.Normal, TimerHandler, default);
        }

        /// <summary>
        /// Executa tarefas definidas pelo aplicativo associadas à liberação ou redefinição de recursos não gerenciados
        /// </summary>
        public override void Dispose()
        {
            // Clearing the dispatcher first stops new ticks from queuing work while the base class
            // tears down the timer.
            _dispatcher = default;

            base.Dispose();
        }

        #endregion Methods
    }
}
