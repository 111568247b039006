/*
 * Raises Idle when no keyboard input and no mouse button press has been seen for longer than the
 * given interval. A WPF input hook records the time of the last activity, and Tick, which is
 * handed to DispatcherTimedExecutor with a five-second span, compares that time against the
 * interval.
 */
using System;
using System.Windows;
using System.Windows.Input;
namespace Evvinor.Gemini.Utility.Basic
{
    public sealed class IdleDetector
    {
        private DateTime _lastActitivty = DateTime.Now;
        private TimeSpan _interval = TimeSpan.Zero;
        private bool _isIdle = false;
        public event EventHandler Idle;

        private readonly DispatcherTimedExecutor _dteLock;

        public IdleDetector(TimeSpan interval)
        {
            _dteLock = new DispatcherTimedExecutor(Tick, TimeSpan.FromSeconds(5));
            _interval = interval;
            // This subscribes to the application-wide input manager, so input in any window of the
            // app counts as activity.
            InputManager.Current.PreProcessInput += PreProcessInput;
        }

        /// <summary>
        /// With a 10-minute interval and the last input at time T, Idle fires only once Now minus T
        /// is more than 10 minutes, because the comparison is strict.
        /// </summary>
        private void Tick()
        {
            // Idle fires once per period of inactivity; ClearIdle arms it again.
            if (!_isIdle && DateTime.Now - _lastActitivty > _interval)
            {
                _isIdle = true;
                Idle?.Invoke(this, new EventArgs());
            }
        }

        private void PreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            InputEventArgs input = e.StagingItem.Input;

            // Every keyboard event counts as activity, key releases included. A mouse event counts
            // only when at least one of the five buttons is pressed.
            if (input is MouseEventArgs || input is KeyboardEventArgs)
            {
                if (e.StagingItem.Input is MouseEventArgs mouse)
                {
                    bool noMouseButtonDown = mouse.LeftButton == MouseButtonState.Released &&
                        mouse.RightButton == MouseButtonState.Released &&
                        mouse.MiddleButton == MouseButtonState.Released;

                    bool noExtraMouseButtonDown = mouse.XButton1 == MouseButtonState.Released &&
                        mouse.XButton2 == MouseButtonState.Released;

                    //Apenas movimento do mouse, não é atividade
                    if (noMouseButtonDown && noExtraMouseButtonDown)
                    {
                        return;
                    }
                }

                _lastActitivty = DateTime.Now;
            }
        }

        public void ClearIdle()
        {
            _isIdle = false;
        }
    }
}
