using System;
using System.Diagnostics;
using System.Threading;

namespace SimHub.Plugins.Motion.Core
{
    /// <summary>
    /// Periodic timer with a millisecond interval: a background thread raises Elapsed each time
    /// Interval milliseconds have passed since the last tick (Resolution is the allowed lateness in
    /// ms, 0 meaning as tight as possible).
    /// </summary>
    public class MultimediaTimer : IDisposable
    {
        private Thread thread;
        private volatile bool running;

        public int Interval { get; set; } = 10;

        public int Resolution { get; set; } = 1;

        public event EventHandler Elapsed;

        public void Start()
        {
            if (running)
                return;
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "MultimediaTimer", Priority = ThreadPriority.Highest };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
            thread = null;
        }

        public void Dispose() => Stop();

        private void Run()
        {
            var clock = Stopwatch.StartNew();
            double next = Interval;
            while (running)
            {
                double wait = next - clock.Elapsed.TotalMilliseconds;
                if (wait > Resolution + 1)
                    Thread.Sleep(1);
                else if (wait > 0)
                    Thread.SpinWait(100);
                else
                {
                    next += Interval;
                    if (next < clock.Elapsed.TotalMilliseconds)
                        next = clock.Elapsed.TotalMilliseconds + Interval;
                    Elapsed?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
