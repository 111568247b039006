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

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="TimedExecutor" />
        /// No period means the timer never fires until Change is called.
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
            _action = action ?? throw new ArgumentNullException(nameof(action));

            // MaxValue maps to int.MaxValue milliseconds, which is about 24.8 days, used here as
            // "do not run".
            if (dueTime == TimeSpan.MaxValue)
            {
                _timer = new Timer(Callback, null, int.MaxValue, int.MaxValue);
            }
            else
            {
                _timer = new Timer(Callback, null, dueTime, period);
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Para o temporizador
        /// </summary>
        public void Stop()
        {
            Change(int.MaxValue);
        }

        /// <summary>
        /// Altera o período do temporizador (em milissegundos), usado também como tempo inicial
        /// </summary>
        /// <param name="period">O período de tempo</param>
        public void Change(int period)
        {
            Change(period, period);
        }

        /// <summary>
        /// Altera o tempo inicial e o período do temporizador (em milissegundos)
        /// </summary>
        /// <param name="dueTime">O tempo inicial</param>
        /// <param name="period">O período de tempo</param>
        public void Change(int dueTime, int period)
        {
            _timer?.Change(dueTime, period);
        }

        /// <summary>
        /// Altera o período do temporizador, usado também como tempo inicial
        /// </summary>
        /// <param name="period">O período de tempo</param>
        public void Change(TimeSpan period)
        {
            Change(period, period);
        }

        /// <summary>
        /// Altera o tempo inicial e o período do temporizador
        /// </summary>
        /// <param name="dueTime">O tempo inicial</param>
        /// <param name="period">O período de tempo</param>
        public void Change(TimeSpan dueTime, TimeSpan period)
        {
            _timer?.Change(dueTime, period);
        }

        /// <summary>
        /// Delegado para chamada do temporizador
        /// After every run memory is released, whatever the action did.
        /// </summary>
        /// <param name="state">O estado</param>
        protected virtual void Callback(object state)
        {
            _action?.Invoke();
            MemoryManager.ReleaseMemory();
        }

        #endregion Methods

        #region IDisposable Members

        /// <summary>
        /// Executa tarefas definidas pelo aplicativo associadas à liberação ou redefinição de recursos não gerenciados
        /// </summary>
        public virtual void Dispose()
        {
            // The timer is stopped before it is disposed, and the action is cleared, so a late
            // callback does nothing.
            Change(int.MaxValue);
            _timer?.Dispose();
            _timer = null;

            _action = null;
            MemoryManager.ReleaseMemory();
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
        /// Dispatcher da thread que criou o executor, onde a ação é executada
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
            DispatcherOperationCallback timerHandler = delegate
            {
                _action?.Invoke();
                return default;
            };

            // BeginInvoke queues and returns at once, so slow actions pile up on the dispatcher
            // rather than blocking the timer; after Dispose the null dispatcher skips the call.
            _dispatcher?.BeginInvoke(DispatcherPriority.Normal, timerHandler, default);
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
