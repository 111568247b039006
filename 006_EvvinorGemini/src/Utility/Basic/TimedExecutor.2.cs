using System;
using System.Threading;

namespace Evvinor.Gemini.Utility.Basic {

    public class TimedExecutor : IDisposable {

        private Timer _timer;
        protected Action _action;

        /// <summary>
        /// No period means the timer never fires until Change is called.
        /// </summary>
        public TimedExecutor(Action action) : this(action, TimeSpan.MaxValue) {
        }

        public TimedExecutor(Action action, TimeSpan period) : this(action, period, period) {
        }

        public TimedExecutor(Action action, TimeSpan dueTime, TimeSpan period) {
            _action = action ?? throw new ArgumentNullException(nameof(action));
                        
            // MaxValue maps to int.MaxValue milliseconds, which is about 24.8 days, used here as
            // "do not run".
            if (dueTime == TimeSpan.MaxValue) {
                _timer = new Timer(Callback, null, int.MaxValue, int.MaxValue);
            } else {
                _timer = new Timer(Callback, null, dueTime, period);
            }

        }
        /// <summary>
        /// After every run memory is released, whatever the action did.
        /// </summary>
        protected virtual void Callback(object state) {
            _action?.Invoke();
            MemoryManager.ReleaseMemory();
        }
        public virtual void Dispose() {
            // The timer is stopped before it is disposed, and the action is cleared, so a late
            // callback does nothing.
            Change(int.MaxValue);
            _timer?.Dispose();
            _timer = null;

            _action = null;
            MemoryManager.ReleaseMemory();
        }

        public void Stop() {
            Change(int.MaxValue);
        }


        public void Change(int period) {
            Change(period, period);
        }

        public void Change(int dueTime, int period) {
            _timer?.Change(dueTime, period);
        }


        public void Change(TimeSpan period) {
            Change(period, period);
        }

        public void Change(TimeSpan dueTime, TimeSpan period) {
            _timer?.Change(dueTime, period);
        }

    }
}
