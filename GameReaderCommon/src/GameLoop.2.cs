/*
 * Runs a dedicated thread that raises Elapsed at a rate derived from Interval. Due times are
 * measured from one Stopwatch, so sleep error does not build up. Enabled starts the thread,
 * Interval resets the schedule, and the handler time of each raised frame is kept for
 * GetLastFrameDuration.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using log4net;
using SimHub;

namespace GameReaderCommon {
    /// <summary>
    /// this replace the windows timer with a thread that call itself back
    /// emulating the windows timer with it's drifting behaviour
    /// </summary>
    public class GameLoop {
        /// <summary>
        /// Starts at 10 fps, i.e. 100 ms frames, which matches the initial interval value.
        /// </summary>
        int TargetFramerate { get; set; } = (int)System.Math.Round(System.Math.Min(10.0, 60.0), 0);

        int interval = 100;


        private Thread loopThread;


        Stopwatch StopWatch = new Stopwatch();
        /// <summary>
        /// Frame counter; frame n is due n frame lengths after the stopwatch start.
        /// </summary>
        double id = 0;
        /// <summary>
        /// Starts true, so no thread runs until Enabled is set to true.
        /// </summary>
        public bool Exit = true;

        Stopwatch FrameDurationStopWatch = new Stopwatch();
        double lastFrameDuration = 0;

        public GameLoop(bool useHighPrecision)
        {
            this.UseHighPrecision = useHighPrecision;
        }

        public event EventHandler<ElapsedEventArgs> Elapsed;

        private void StartThread() {
            loopThread = new Thread(MainLoop);
            loopThread.Name = "GameLoopThread";
            loopThread.Priority = 
                UseHighPrecision ? ThreadPriority.AboveNormal : ThreadPriority.Normal;
            loopThread.Start();
        }

        public void SetHighPrecision()
        {
            this.UseHighPrecision = true;
            if(loopThread != null)
                loopThread.Priority = ThreadPriority.AboveNormal;
        }

        public double GetLastFrameDuration()
        {
            return lastFrameDuration;
        }
        public void WaitForEnd() {
            if(loopThread!=null)
            loopThread.Join();
        }

        private void MainLoop() {
            StopWatch.Start();
            while (!Exit) {
                try {
                    if (Exit) {
                        break;
                    }
                    double planForMe = GetFramePlan();
                    TimeSpan soFarMe = StopWatch.Elapsed;
                    // When behind schedule, id skips past every missed slot. Example: with 100 ms
                    // frames, id 3 and 450 ms elapsed, id becomes 5, which is due at 500 ms.
                    while (planForMe - soFarMe.TotalMilliseconds < 0) {
                        //frame Dropped
                        id++;
                        planForMe = GetFramePlan();
                    }
                    int wait_for=(int)(planForMe - soFarMe.TotalMilliseconds);
                    if (wait_for < 0)
                    {
                        wait_for = 0;
                    }
                    Thread.Sleep(wait_for);
                    id++;
                    if (!Exit) {

                        FrameDurationStopWatch.Restart();
                        // Handlers receive null event args; their run time becomes
                        // lastFrameDuration.
                        Elapsed?.Invoke(this, null);
                        FrameDurationStopWatch.Stop();
                        lastFrameDuration = FrameDurationStopWatch.Elapsed.TotalMilliseconds;
                    }
                } catch (System.Exception e) {
                    // An exception from a handler is logged and the loop keeps running.
                    SimHub.Logging.Current.Error(e.ToString() ?? "");
                }
        }
       }

        double GetFramePlan() {
            return 1000.0 / TargetFramerate * id;
        }



        public int Interval {
            set {
                if (interval != value) {
                    lock (this) {
                        interval = value;
                        // Example: 50 ms gives 20 fps and 10 ms is capped at 60 fps. For 2000 ms,
                        // 0.5 rounds to 0 and is raised to 1 fps.
                        this.TargetFramerate = System.Math.Max(1, (int)System.Math.Round(System.Math.Min(1000.0 / value, 60.0), 0)); //60 frames per second is the target, no more
                        // Resetting id and the stopwatch makes the new rate count from now instead
                        // of from the old start.
                        id = 1;
                        StopWatch.Restart();
                    }
                }
            }
        }

        public bool Enabled {
            get {
                return !Exit;
            }
            set {
                if (Exit) {
                    // The loop thread cannot Join itself, so a call from inside a handler only
                    // changes the flag.
                    if (loopThread == Thread.CurrentThread) {
                        Exit = !value;
                        return;
                    }
                    // Waits for any earlier loop thread to finish before a new one starts.
                    loopThread?.Join();
                    Exit = false;
                    StartThread();
                }
                //this is last so it can self correct the thread
                Exit = !value;
            }
        }

        /// <summary>
        /// when true the loop thread runs at above normal priority
        /// </summary>
        public bool UseHighPrecision { get; private set; }
    }
}
