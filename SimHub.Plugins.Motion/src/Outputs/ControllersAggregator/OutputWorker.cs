/*
 * Runs a dedicated thread that pushes the most recent geometry result to one motion output, once
 * per the output's refresh interval. Callers swap in new data with SetState, and the thread reads
 * that state on each pass. Stop ends the loop, applies the last state one final time, and waits
 * for the thread to finish. Failures are logged once, and the output is then marked as failed.
 */
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using System;
using System.Threading;
namespace SimHub.Plugins.Motion.Outputs.ControllersAggregator
{
    /// <summary>
    /// Worker class that continuously updates an output device in its own thread.
    /// </summary>
    public class OutputWorker
    {
        /// <summary>
        /// Replaced as a whole object by SetState, so each pass reads a keep-alive flag and a
        /// geometry result that belong together.
        /// </summary>
        private OutputWorkerState state;
        private bool isEnding;

        /// <summary>
        /// Gets the worker thread instance.
        /// </summary>
        public Thread WorkerThread { get; }

        public OutputWorker(IMotionOutput output, bool keepAlive, CompositeGeometryResult initialGeometryResult)
        {
            Output = output;
            // State is set before the thread starts, so the first pass already has data to apply.
            SetState(keepAlive, initialGeometryResult);
            WorkerThread = new Thread(Worker) { Priority = ThreadPriority.Normal, Name = "Motion " + output.Name, };
            WorkerThread.Start();
        }

        /// <summary>
        /// Blocks the caller through the final apply and its trailing sleep, which is at least one
        /// refresh interval.
        /// </summary>
        public void Stop()
        {
            isEnding = true;
            WorkerThread.Join();
        }

        private void Worker()
        {
            try
            {
                Thread.BeginThreadAffinity();
                // Delays the first write by one refresh interval.
                Thread.Sleep(Output.RefreshRateMs);
                OutputWorkerState currentState;
                bool somethingDone = false;
                while (!isEnding)
                {
                    // Takes the reference once, so a concurrent SetState cannot split one apply
                    // across two states.
                    currentState = state;
                    ApplyState(currentState);
                    somethingDone = true;
                    Thread.Sleep(Output.RefreshRateMs);
                }
                currentState = state;
                // If Stop came before any pass ran, waits another interval before the final write.
                if (!somethingDone)
                {
                    Thread.Sleep(Output.RefreshRateMs);
                }
                if (currentState != null)
                {
                    // Sends the latest state after stopping, so the last value set before Stop
                    // reaches the device.
                    ApplyState(currentState);
                }
                Thread.Sleep(Output.RefreshRateMs);
            }
            finally
            {
                Thread.EndThreadAffinity();
            }
        }

        /// <summary>
        /// Sends either a keep-alive or a full update. Exceptions are caught so the loop keeps
        /// running.
        /// </summary>
        private void ApplyState(OutputWorkerState currentState)
        {
            if (!Output.IsFailed)
            {
                if (currentState.keepAlive)
                {
                    try
                    {
                        Output.KeepAlive(currentState.GeometryResult);
                    }
                    catch (Exception ex)
                    {
                        HandleError(ex, Output);
                    }
                }
                else
                {
                    try
                    {
                        Output.Update(currentState.GeometryResult);
                    }
                    catch (Exception ex)
                    {
                        HandleError(ex, Output);
                    }
                }
            }
        }

        /// <summary>
        /// Logs only when the output is not already in Failure, so repeated errors each frame are
        /// not logged again.
        /// </summary>
        public static void HandleError(Exception ex, IMotionOutput output)
        {
            if (output.ConnectionState != OutputConnectionState.Failure)
            {
                MotionLogging.Current.Error(output.CompleteName + " : " + ex.ToString());
                output.LastErrorMessage = ex.Message;
                output.ConnectionState = OutputConnectionState.Failure;
            }
        }

        /// <summary>
        /// Gets the output instance.
        /// </summary>
        public IMotionOutput Output { get; }

        internal void SetState(bool keepAlive, CompositeGeometryResult geometryResult)
        {
            state = new OutputWorkerState()
            {
                GeometryResult = geometryResult,
                keepAlive = keepAlive,
            };
        }

        public class OutputWorkerState
        {
            public bool keepAlive;
            public CompositeGeometryResult GeometryResult;
        }
    }
}
