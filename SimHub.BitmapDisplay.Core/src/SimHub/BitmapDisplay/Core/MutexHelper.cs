using System;
using System.Threading;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// A named mutex shared by every process of the machine, used to own a physical device.
    /// </summary>
    public class MutexHelper : IDisposable
    {
        private Mutex mutex;
        private bool owned;

        /// <summary>
        /// Opens the named mutex, creating it when no process has it yet; drops any previous one.
        /// </summary>
        public void ForceCreateSharableMutex(string name)
        {
            ReleaseMutex();
            mutex?.Dispose();
            mutex = new Mutex(false, "Global\\" + name.Replace("\\", "_"));
        }

        /// <summary>
        /// True when this instance now owns the mutex; an abandoned mutex counts as owned.
        /// </summary>
        public bool WaitForMutex(int millisecondsTimeout)
        {
            if (mutex == null)
                return false;
            if (owned)
                return true;
            try
            {
                owned = mutex.WaitOne(millisecondsTimeout);
            }
            catch (AbandonedMutexException)
            {
                owned = true;
            }
            return owned;
        }

        /// <summary>
        /// Gives the mutex back if this instance owns it; does nothing otherwise.
        /// </summary>
        public void ReleaseMutex()
        {
            if (!owned)
                return;
            owned = false;
            try
            {
                mutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
            }
        }

        public void Dispose()
        {
            ReleaseMutex();
            mutex?.Dispose();
            mutex = null;
        }
    }
}
