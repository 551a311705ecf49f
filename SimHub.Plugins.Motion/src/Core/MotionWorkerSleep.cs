/*
 * Runs the motion pass on its own named thread, started in the constructor, which repeats
 * ProcessCore with a 2 ms sleep after each pass until DisposeCore sets the end flag. DisposeCore
 * then waits up to 10 seconds for the thread to finish before disposing the sleeper.
 */
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Core.UI;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Media.Media3D;
using TaltaZa.Extensions;
using TaltaZa.WPF.WindowPlacementStore;

namespace SimHub.Plugins.Motion.Core
{
    internal class MotionWorkerSleep : MotionWorkerBase, IDisposable
    {
        public Thread UpdateThread { get; }

        public MotionWorkerSleep(MotionPluginSettings motionPluginSettings, TimeWatcher timeWatcher) : base(motionPluginSettings, timeWatcher)
        {
            UpdateThread = new Thread(Process);
            UpdateThread.Name = "MotionUpdateThread";
            UpdateThread.Priority = ThreadPriority.Highest;

            UpdateThread.Start();
        }

        private TaltaZa.HighPrecisionSleeper highPrecisionSleeper = new TaltaZa.HighPrecisionSleeper();
        private bool end;

        private void Process()
        {
            // Paired with EndThreadAffinity after the loop, telling the runtime that this code
            // depends on staying on the current OS thread.
            Thread.BeginThreadAffinity();
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;


            long ticksPerMs = Stopwatch.Frequency / 1000;
            long targetDurationTicks = (long)(2.5 * ticksPerMs);
            long minSleepTicks = (long)(1.75 * ticksPerMs);
            long lastTimestamp = Stopwatch.GetTimestamp();
            while (!end)
            {
                // An exception is logged and the loop goes on with the next pass, so one failing
                // pass does not end the thread.
                try
                {
                    long iterStart = Stopwatch.GetTimestamp();

                    ProcessCore();

                    long elapsed = Stopwatch.GetTimestamp() - iterStart;

                    double sleepMs = (double)(Math.Max(minSleepTicks, targetDurationTicks - elapsed)) / ticksPerMs;


                    if (!disposedValue)
                    {
                        Thread.Sleep(2);

                    }

                }
                catch (Exception e)
                {
                    MotionLogging.Current.Error(e.ToString());
                }
            }

            Thread.EndThreadAffinity();

        }



        protected override void DisposeCore()
        {
            end = true;
            // Join gives up after 10 seconds; the sleeper is disposed either way.
            UpdateThread?.Join(10000);
            highPrecisionSleeper.Dispose();

        }
    }
}
