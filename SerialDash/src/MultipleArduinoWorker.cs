/*
 * Sends customMessage through the controller on a background task, running at most one send at a
 * time. Restart counts each request in ToProcess and starts a new task only when none exists or
 * the last has completed. The task resets the count to zero and sets Finished. Dispose waits for
 * any running send.
 */
namespace SerialDash
{
    using ArqSerialLib;
    using static SimHub.Logging;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    class MultipleArduinoWorker : IDisposable
    {
        public byte[] customMessage;

        public bool Finished;

        private SerialDashController controller;

        public int ToProcess; 
            
        private Task UpdateTask;

        public MultipleArduinoWorker(SerialDashController cc)
        {
            this.controller = cc;
        }

        public void Dispose()
        {
            UpdateTask?.Wait();
        }

        public void Restart()
        {
            Interlocked.Increment(ref this.ToProcess);
            // The count grows only while a send is pending, so reaching 60 means that many
            // requests arrived during one send.
            if (this.ToProcess == 60)
            {
                SimHub.Logging.Current.Info("Arduino update is currently very late, check for parasites/EMI causes, USB cable, USB HUB, USB port, external power");
            }
            if (UpdateTask == null || (UpdateTask?.IsCompleted ?? false) || (UpdateTask?.IsFaulted ?? false))
                UpdateTask = Task.Run(() =>
                {
                    try
                    {
                        controller.Send(customMessage, false);
                    }
                    catch
                    {

                    }
                    // Exceptions from Send are swallowed, so this reset and Finished are still
                    // reached.
                    Interlocked.Exchange(ref ToProcess, 0);
                    Finished = true;
                });
        }
    }
}
