/*
 * Runs a dedicated highest-priority thread that keeps pushing the latest game state to every
 * configured motion device. The thread starts in the constructor, so updates begin at once. Until
 * SetCurrentGameState stores a snapshot, each pass only refreshes LastDt and sleeps. UpdateUIData
 * copies the last measured interval into WorkerState. Dispose asks all devices to stop, then
 * raises the flag that ends the loop, then joins the thread.
 */
using SimHub.Motion;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using TaltaZa;

namespace SimHub.Plugins.Motion.Core
{
    /// <summary>
    /// worker thread context which computes and writes data to motion device each thread time interval.
    /// </summary>
    internal class MotionWorker : IDisposable
    {

        private TimeWatcher timeWatcher;

        private bool disposedValue;
        public TimeData LastDt { get; set; }

        public Thread UpdateThread { get; }

        private MotionInputData motionInputData = null;
        private readonly MotionPluginSettings motionPluginSettings;

        public MotionWorker(MotionPluginSettings motionPluginSettings, TimeWatcher timeWatcher)
        {
            // The worker builds its own TimeWatcher from the supplied one, while LastDt is seeded
            // from the supplied watcher until the first pass replaces it.
            this.timeWatcher = new TimeWatcher(timeWatcher);
            this.motionPluginSettings = motionPluginSettings;
            this.LastDt = timeWatcher.GetDtMs();
            this.UpdateThread = new Thread(Process);
            this.UpdateThread.Name = "MotionUpdateThread";
            this.UpdateThread.Priority = ThreadPriority.Highest;
            UpdateThread.Start();
        }


        private void Process()
        {
            while (!disposedValue)
            {
                try
                {
                    // LastDt is measured once per pass, and that same value is handed to every
                    // device in the pass.
                    LastDt = timeWatcher.GetDtMs();

                    if (motionInputData != null)
                    {
                        foreach (var device in motionPluginSettings.Devices)
                        {
                            // The TimeData fields are rewritten on the object returned by
                            // ShallowCopy rather than on the shared motionInputData. A snapshot
                            // set by SetCurrentGameState mid-pass is picked up by the next device.
                            var tmpMotionInputData = motionInputData.ShallowCopy();

                            // With neither an active licence nor a running trial, the device
                            // receives a fresh, empty MotionInputData instead of game data.
                            if (!SimHub.Licensing.GlobalLicenseManager.HasActiveMotionLicence()
                                && !SimHub.Licensing.GlobalLicenseManager.MotionTrialActive())
                            {
                                tmpMotionInputData = new MotionInputData();
                            }


                            // The game's own time data is kept in SourceTimeData before TimeData
                            // is overwritten with the worker's measured interval.
                            tmpMotionInputData.SourceTimeData = tmpMotionInputData.TimeData;

                            tmpMotionInputData.TimeData = LastDt;

                            try
                            {
                                device.Update(LastDt, tmpMotionInputData);
                            }
                            catch (Exception ex)
                            {
                                MotionLogging.Current.Error(ex.ToString() +" currentmotionInputData : "+tmpMotionInputData.ToJson(false));
                                // The failure is logged and the pass moves on to the next device
                                // for this cycle.
                                continue;
                            }

                         
                        }
                    }

                    if (!disposedValue)
                    {
                        // The 2 ms sleep paces the loop between passes and is skipped once
                        // disposal has begun.
                        Thread.Sleep(2);
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps the loop alive after an unexpected error, so only the
                    // disposal flag ends the thread.
                    MotionLogging.Current.Error(ex.ToString());
                }
            }
        }


        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Each device's Stop runs on its own task, so the devices stop in parallel. The
                // wait gives up after 5000 ms, whether or not every task has finished.
                var stopMotionDeviceTasks = new List<Task>();
              
                foreach (var device in this.motionPluginSettings.Devices)
                {
                    _ = device?.Output;
                    stopMotionDeviceTasks.Add(Task.Run(() => device.Stop())); 
                }

                Task.WaitAll(stopMotionDeviceTasks.ToArray(), 5000);

                // The flag is raised only after the stop wait, so the update loop keeps running
                // while devices are stopping.
                disposedValue = true;

                if (disposing)
                {
                    // Join waits for the loop to see the flag and leave its current pass, which
                    // can include a sleep of up to 2 ms.
                    UpdateThread.Join();
                }

            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        internal void UpdateUIData()
        {
            foreach (var device in this.motionPluginSettings.Devices)
            {
                device.UpdateUIData();
            }

            // Publishes the interval measured by the worker thread's latest pass.
            this.motionPluginSettings.WorkerState.LastWorkerTimeInterval = LastDt.DtMs;
        }

        internal void SetCurrentGameState(MotionInputData motionInputData)
        {
            this.motionInputData = motionInputData;
        }
    }
}
