using System;
using System.Windows.Threading;

namespace TaltaZa.WPF
{
    /// <summary>
    /// Runs an action on a dispatcher once calls stop coming: Debounce waits for a quiet interval
    /// after the last call, Throttle runs at most once an interval while calls keep coming. Only
    /// the action and parameter of the latest call run.
    /// </summary>
    public class DebounceDispatcher
    {
        private DispatcherTimer timer;
        private Action<object> pendingAction;
        private object pendingParam;
        private DateTime lastRun = DateTime.MinValue;

        /// <summary>
        /// Runs action(param) once interval milliseconds have passed without another call.
        /// </summary>
        public void Debounce(int interval, Action<object> action, object param = null, DispatcherPriority priority = DispatcherPriority.ApplicationIdle, Dispatcher disp = null)
        {
            pendingAction = action;
            pendingParam = param;
            Start(interval, priority, disp);
        }

        /// <summary>
        /// Runs action(param) at most once per interval milliseconds: the first call waits for
        /// what is left of the interval since the last run, later calls before it fires only
        /// replace the action.
        /// </summary>
        public void Throttle(int interval, Action<object> action, object param = null, DispatcherPriority priority = DispatcherPriority.ApplicationIdle, Dispatcher disp = null)
        {
            pendingAction = action;
            pendingParam = param;
            if (timer != null)
            {
                return;
            }
            var wait = interval - (DateTime.UtcNow - lastRun).TotalMilliseconds;
            Start((int)Math.Max(0, wait), priority, disp);
        }

        private void Start(int interval, DispatcherPriority priority, Dispatcher disp)
        {
            timer?.Stop();
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(Math.Max(0, interval)), priority, OnTick, disp ?? Dispatcher.CurrentDispatcher);
            timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            // A timer replaced by a later call does not run.
            if (sender != timer)
            {
                return;
            }
            timer = null;
            lastRun = DateTime.UtcNow;
            var action = pendingAction;
            var param = pendingParam;
            pendingAction = null;
            pendingParam = null;
            action?.Invoke(param);
        }
    }
}
