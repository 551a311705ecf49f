using System;
using System.Threading;

namespace NamedPipeWrapper.Threading
{
    /// <summary>
    /// Runs one action on a background thread and reports how it ended.
    /// </summary>
    internal class Worker
    {
        public event WorkerSucceededEventHandler Succeeded;

        public event WorkerExceptionEventHandler Error;

        public void DoWork(Action action)
        {
            // A background thread, so it never keeps the process alive.
            var thread = new Thread(() => DoWorkImpl(action)) { IsBackground = true, Name = "NamedPipeWrapper worker" };
            thread.Start();
        }

        /// <summary>
        /// Succeeded fires only when the action returns. An exception from the action or from a
        /// Succeeded handler goes to Error.
        /// </summary>
        private void DoWorkImpl(Action action)
        {
            try
            {
                action();
                Succeeded?.Invoke();
            }
            catch (Exception e)
            {
                Error?.Invoke(e);
            }
        }
    }
}
