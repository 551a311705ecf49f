/*
 * Runs the action once, on a thread-pool timer thread, after calls to Trigger have stopped for the
 * given interval in milliseconds.
 */
using System;
using System.Timers;

namespace TaltaZa.MonitorExtendedInfos
{
    internal class DebounceDispatcher
    {
        private readonly System.Timers.Timer _timer;
        private readonly Action _action;

        public DebounceDispatcher(int interval, Action action)
        {
            _action = action;
            _timer = new System.Timers.Timer(interval);
            _timer.Elapsed += TimerElapsed;
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            _action();
        }

        public void Trigger()
        {
            // Stopping and then starting restarts the countdown, so each call moves the action
            // back by a full interval.
            _timer.Stop();
            _timer.Start();
        }
    }
}
