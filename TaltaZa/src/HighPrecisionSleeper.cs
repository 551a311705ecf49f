using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace TaltaZa
{
    /// <summary>
    /// Sleeps for fractions of a millisecond on a high-resolution waitable timer (a plain
    /// waitable timer where the system has none); the timer is made on first use.
    /// </summary>
    public class HighPrecisionSleeper : IDisposable
    {
        private const uint CREATE_WAITABLE_TIMER_HIGH_RESOLUTION = 0x00000002;
        private const uint TIMER_ALL_ACCESS = 0x001F0003;
        private const uint INFINITE = 0xFFFFFFFF;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWaitableTimerEx(IntPtr attributes, string name, uint flags, uint access);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetWaitableTimer(IntPtr timer, ref long dueTime, int period, IntPtr completionRoutine, IntPtr argToCompletionRoutine, bool resume);

        [DllImport("kernel32.dll")]
        private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        private IntPtr timer;
        private bool disposed;

        public void Sleep(double milliseconds)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(HighPrecisionSleeper));
            }
            if (timer == IntPtr.Zero)
            {
                timer = CreateWaitableTimerEx(IntPtr.Zero, null, CREATE_WAITABLE_TIMER_HIGH_RESOLUTION, TIMER_ALL_ACCESS);
                if (timer == IntPtr.Zero)
                {
                    timer = CreateWaitableTimerEx(IntPtr.Zero, null, 0, TIMER_ALL_ACCESS);
                }
            }
            // A negative due time is relative, in 100 ns units.
            long dueTime = -(long)(milliseconds * 10000);
            if (timer == IntPtr.Zero || !SetWaitableTimer(timer, ref dueTime, 0, IntPtr.Zero, IntPtr.Zero, false))
            {
                Thread.Sleep(TimeSpan.FromTicks(-dueTime));
                return;
            }
            WaitForSingleObject(timer, INFINITE);
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                if (timer != IntPtr.Zero)
                {
                    CloseHandle(timer);
                    timer = IntPtr.Zero;
                }
            }
        }
    }
}
