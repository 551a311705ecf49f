/*
 * Coalesces bursts of requests so that an action runs at most once per interval. Schedule marks
 * work as pending and starts a background loop if none is running. The loop waits one interval,
 * runs the action if anything was pending, and repeats. After an idle interval it ends and clears
 * the token source, so the next Schedule starts a fresh loop. The lock guards _pending and _cts,
 * which are shared between callers and the loop. Cancel stops the loop and drops any pending
 * request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    public class ThrottleDebounceDispatcher
    {
        private readonly object _lock = new object();
        private CancellationTokenSource? _cts;
        private DateTime _lastRun = DateTime.MinValue;
        private bool _pending;

        /// <summary>
        /// While a loop is alive, later calls only set _pending; their interval and action are
        /// ignored in favour of those captured when the loop started. The first run happens one
        /// interval after the first call.
        /// </summary>
        public void Schedule(TimeSpan interval, Action action)
        {
            lock (_lock)
            {
                _pending = true;

                if (_cts == null)
                {
                    _cts = new CancellationTokenSource();
                    _ = RunLoop(interval, action, _cts.Token);
                }
            }
        }

        private async Task RunLoop(TimeSpan interval, Action action, CancellationToken token)
        {
            try
            {
                while (true)
                {
                    await Task.Delay(interval, token);

                    bool shouldRun;
                    lock (_lock)
                    {
                        // No Schedule arrived during the last interval. Clearing _cts under the
                        // lock lets the next Schedule see that no loop is running.
                        if (!_pending)
                        {
                            _cts = null;
                            return;
                        }

                        _pending = false;
                        _lastRun = DateTime.UtcNow;
                        shouldRun = true;
                    }

                    // The action runs outside the lock, so other threads calling Schedule are not
                    // blocked while it executes. A Schedule made during the action sets _pending
                    // for the next round.
                    if (shouldRun)
                        action();
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                // An exception from the action is logged and ends the loop.
                SimHub.Motion.MotionLogging.Current.Error(ex.ToString());
                lock (_lock)
                {
                    // The token check clears _cts only if it still belongs to this loop, so a
                    // newer loop started after a Cancel is not orphaned.
                    if (_cts != null && _cts.Token == token)
                        _cts = null;
                }
            }
        }

        /// <summary>
        /// Cancelling makes the pending Task.Delay throw, which the loop swallows. Resetting
        /// _pending means no run happens for requests made before the cancel.
        /// </summary>
        public void Cancel()
        {
            lock (_lock)
            {
                _cts?.Cancel();
                _cts = null;
                _pending = false;
            }
        }
    }
}
