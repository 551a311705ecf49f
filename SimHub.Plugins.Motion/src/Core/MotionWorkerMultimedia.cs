/*
 * Drives the motion pass from a multimedia timer started in the constructor. Each Elapsed tick
 * runs ProcessCore under the shared lock, but only when no pass is running and more than 0.9 ms
 * have passed since the last pass ended. DisposeCore stops the timer; exceptions from a tick are
 * logged.
 */
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Core.UI;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using System;
using System.Threading;
using System.Timers;
using System.Windows.Media.Media3D;
using TaltaZa.Extensions;
using TaltaZa.WPF.WindowPlacementStore;

namespace SimHub.Plugins.Motion.Core
{
    internal class MotionWorkerMultimedia : MotionWorkerBase, IDisposable
    {
        private MultimediaTimer multimediaTimer;
        private TimeSpan lastTriggerEnded;

        public MotionWorkerMultimedia(MotionPluginSettings motionPluginSettings, TimeWatcher timeWatcher) : base(motionPluginSettings, timeWatcher)
        {
            multimediaTimer = new MultimediaTimer();
            multimediaTimer.Resolution = 0;
            multimediaTimer.Interval = 2;
            multimediaTimer.Elapsed += MultimediaTimer_Elapsed;

            multimediaTimer.Start();
        }

        private void MultimediaTimer_Elapsed(object sender, EventArgs e)
        {
            try
            {
                // TryEnter skips the tick instead of waiting when a pass still holds the lock, so
                // ticks never pile up behind a slow pass.
                if (Monitor.TryEnter(lockObj))
                {
                    try
                    {
                        var sinceLastTrigger = stopwatch.Elapsed - lastTriggerEnded;
                        // Example: if a pass ends at 10.0 ms, a tick at 10.5 ms does nothing and a
                        // tick at 12.0 ms runs.
                        if (sinceLastTrigger.TotalMilliseconds > 0.9)
                        {

                            ProcessCore();
                            lastTriggerEnded = stopwatch.Elapsed;
                        }
                    }
                    finally { Monitor.Exit(lockObj); }
                }
            }
            catch (Exception ex)
            {
                MotionLogging.Current.Error(ex.ToString());
            }
        }


        protected override void DisposeCore()
        {
            multimediaTimer?.Stop();

        }
    }
}
