/*
 * Two IGameLoop timers that each raise Elapsed at a fixed rate on their own thread. The rate comes
 * from Interval in milliseconds and is capped at 60 frames per second. Frames are scheduled at
 * absolute times from one stopwatch start, id × period, so lateness does not build up and missed
 * frames are skipped. Enabled starts and stops the thread through the Exit flag, and each loop
 * records how long its handlers took. GameLoop only sleeps, with the system timer set to 1 ms;
 * GameLoopEx sleeps, then spin-waits the last 2 ms, all under a lock it shares with Interval.
 */
using GameReaderCommon;
using log4net;
using SimHub;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading;
using System.Timers;

namespace GameReaderCommon
{
    public class GameLoop : IGameLoop
    {
        /// <summary>
        /// timeBeginPeriod and timeEndPeriod set and restore the Windows timer resolution. MainLoop
        /// pairs them so Thread.Sleep wakes close to 1 ms accuracy while the loop runs.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", SetLastError = true)]
        public static extern UInt32 TimeBeginPeriod(UInt32 uMilliseconds);

        [DllImport("winmm.dll", EntryPoint = "timeEndPeriod", SetLastError = true)]
        public static extern UInt32 TimeEndPeriod(UInt32 uMilliseconds);
        /// <summary>
        ///内部变量，无法公开读取
        /// </summary>
        int TargetFramerate
        { get; set; } = (int)Math.Round(Math.Min(10.0, 60), 0);
        /// <summary>
        /// Milliseconds between frames; the default of 100 matches the starting rate of 10 frames
        /// per second.
        /// </summary>
        int interval = 100;
        /// <summary>
        /// Time origin of the frame schedule; it is restarted whenever Interval changes.
        /// </summary>
        Stopwatch StopWatch = new Stopwatch();
        /// <summary>
        /// True means stopped, so nothing runs until Enabled is set. MainLoop checks it before
        /// scheduling and again before raising Elapsed.
        /// </summary>
        public bool Exit = true;
        System.Threading.Thread loopThread;

        /// <summary>
        /// 内部变量，无法公开读取
        /// </summary>
        double id;
        Stopwatch FrameDurationStopWatch = new Stopwatch();
        /// <summary>
        /// Milliseconds the Elapsed handlers took in the latest frame; 0 before any frame has run.
        /// </summary>
        double lastFrameDuration;

        public GameLoop(bool useHighPrecision)
        {
            this.UseHighPrecision = useHighPrecision;
        }

        private void StartThread()
        {
            // With UseHighPrecision the thread gets Highest priority to cut wake-up delay after
            // each sleep.
            loopThread = new System.Threading.Thread(this.MainLoop)
            {
                Name = "GameLoopThread",
                Priority = this.UseHighPrecision ? ThreadPriority.Highest : ThreadPriority.Normal
            };
            loopThread.Start();
        }
        public event System.EventHandler<ElapsedEventArgs> Elapsed;
        /// <summary>
        /// Gets the last frame duration.
        /// </summary>
        /// <returns>The latest frame duration in milliseconds.</returns>
        public double GetLastFrameDuration()
        {
            return lastFrameDuration;
        }

        /// <summary>
        /// Blocks until the loop thread returns; returns at once if no thread was ever started.
        /// </summary>
        public void WaitForEnd()
        {
            loopThread?.Join();
        }

        private void MainLoop()
        {
            StopWatch.Start();
            TimeBeginPeriod(1);    //// 设置系统最小时间片为1ms
            try
            {
                while (true)
                {
                    // An exception from a handler is logged and the loop goes on to the next
                    // frame, so one failure does not stop the timer.
                    try
                    {
                        if (Exit) { break; }
                        double FramePlan = GetFramePlan();
                        TimeSpan Elapsed = StopWatch.Elapsed;

                        // Late frames are dropped rather than fired in a burst. At 50 ms per frame
                        // with id 2 (plan 100) and 230 ms elapsed, id moves to 5 and the next
                        // frame is due at 250 ms.
                        while ((FramePlan - Elapsed.TotalMilliseconds) < 0)//已经超过了预期，要跳帧
                        {
                            id++;
                            FramePlan = GetFramePlan();
                        }
                        // Elapsed was read before the skip loop, so the plan is not behind it and
                        // the sleep is the remaining gap, 20 ms in the example.
                        Thread.Sleep(Math.Max(0, (int)(FramePlan - Elapsed.TotalMilliseconds)));
                        // Moves to the following period before raising, so the next pass aims one
                        // period later.
                        id++;
                        if (!Exit)
                        {
                            FrameDurationStopWatch.Reset();
                            FrameDurationStopWatch.Start();
                            // Handlers get null event arguments; they must not rely on a signal
                            // time.
                            this.Elapsed?.Invoke(this, null);
                            FrameDurationStopWatch.Stop();

                            lastFrameDuration = FrameDurationStopWatch.Elapsed.TotalMilliseconds;
                        }
                        
                    }
                    catch (Exception e)
                    { Logging.Current.Error(e.ToString() ?? ""); }
                }
            }
            finally
            {
                TimeEndPeriod(1); //// 恢复系统最小时间片
            }
            
        }

        /// <summary>
        /// Target time of frame id in milliseconds after the stopwatch start. At 20 frames per
        /// second, id 3 is due at 150 ms.
        /// </summary>
        private double GetFramePlan()
        { return 1000.0 / TargetFramerate * id; }

        public int Interval
        {
            get
            {
                return interval;
            }
            set
            {
                if (interval != value)
                {
                    lock (this)
                    {
                        interval = value;
                        // Interval 50 gives 20 frames per second and interval 10 is capped at 60.
                        // Interval 5000 gives 0.2, which rounds to 0 and is raised to 1 frame per
                        // second.
                        TargetFramerate = Math.Max(1, (int)Math.Round(Math.Min((1000.0 / value), 60), 0));
                        // The schedule restarts with the new period, so the first frame falls one
                        // period after the change.
                        id = 1;
                        StopWatch.Restart();
                    }
                }
            }
        }
        public bool Enabled { get => !Exit; set
            {
                if (Exit) {
                    // The loop thread cannot join itself, so a handler that sets Enabled only sets
                    // the flag and returns.
                    if (loopThread == Thread.CurrentThread) { Exit = !value; return; }
                    // The old loop thread is joined first, so the new loop does not overlap it.
                    loopThread?.Join();
                    Exit = false; StartThread();
                }
                Exit = !value;
            }
        }

        public bool UseHighPrecision
        {
            get;
        }
    }
    /// <summary>
    /// Same schedule as GameLoop, but it ends each wait by spinning for finer timing. It does not
    /// change the system timer resolution.
    /// </summary>
    public class GameLoopEx : IGameLoop
    {
        /// <summary>
        ///内部变量，无法公开读取
        /// </summary>
        int TargetFramerate
        { get; set; } = (int)Math.Round(Math.Min(10.0, 60), 0);
        int interval = 100;
        Stopwatch StopWatch = new Stopwatch();
        public bool Exit = true;
        System.Threading.Thread loopThread;

        /// <summary>
        /// 内部变量，无法公开读取
        /// </summary>
        double id;
        public event System.EventHandler<ElapsedEventArgs> Elapsed;
        object lockobj = new object();
        Stopwatch FrameDurationStopWatch = new Stopwatch();
        double lastFrameDuration;
        
        private void StartThread()
        {
            // This thread always runs at Highest priority and is left unnamed.
            loopThread = new System.Threading.Thread(this.MainLoop)
            {
                Priority = ThreadPriority.Highest,
            };
            loopThread.Start();
        }
        /// <summary>
        /// Gets the last frame duration.
        /// </summary>
        /// <returns>The latest frame duration in milliseconds.</returns>
        public double GetLastFrameDuration()
        {
            return lastFrameDuration;
        }

        private void MainLoop()
        {
            StopWatch.Start();
            while (true)
            {
                try
                {

                    if (Exit) { break; }
                    // The schedule is computed under this lock, which Interval also takes, so a
                    // change waits for the current frame to finish.
                    lock (lockobj)
                    {
                        double FramePlan = GetFramePlan();
                        TimeSpan Elapsed = StopWatch.Elapsed;

                        while ((FramePlan - Elapsed.TotalMilliseconds) < 0)//已经超过了预期，要跳帧
                        {
                            id++;
                            FramePlan = GetFramePlan();
                        }
                        double waittime = FramePlan - StopWatch.Elapsed.TotalMilliseconds;

                        // It sleeps in steps until no more than 2 ms are left, each step 1 ms
                        // short of the gap. With 7.6 ms left it sleeps 6 ms, then checks the time
                        // again.
                        while (waittime > 2E-3 * 1000)
                        {
                            Thread.Sleep((int)(Math.Truncate(waittime) - 1));
                            waittime = FramePlan - StopWatch.Elapsed.TotalMilliseconds;

                        }
                        waittime = FramePlan - StopWatch.Elapsed.TotalMilliseconds;

                        // The last 2 ms or less are busy-waited against the stopwatch, which
                        // avoids the coarse wake-up of Sleep.
                        while (waittime > 0) { Thread.SpinWait(50); waittime = FramePlan - StopWatch.Elapsed.TotalMilliseconds; }
                        id++;
                        if (!Exit)
                        {
                            FrameDurationStopWatch.Reset();
                            FrameDurationStopWatch.Start();
                            this.Elapsed?.Invoke(this, null);
                            FrameDurationStopWatch.Stop();

                            lastFrameDuration = FrameDurationStopWatch.Elapsed.TotalMilliseconds;
                        }
                    }
                }
                catch (Exception e)
                { Logging.Current.Error(e.ToString() ?? ""); }
            }
        }

        private double GetFramePlan()
        { return 1000.0 / TargetFramerate * id; }

        public int Interval
        {
            get
            {
                return interval;
            }
            set
            {
                if (interval != value)
                {
                    lock (lockobj)
                    {
                        interval = value;
                        // Interval 20 gives 50 frames per second, or 20 ms per frame.
                        TargetFramerate = (int)Math.Round(Math.Min((1000.0 / value), 60), 0);
                        id = 1;
                        StopWatch.Restart();
                    }
                }
            }
        }
        public bool Enabled
        {
            get => !Exit; set
            {
                if (Exit)
                {
                    // A handler that sets Enabled only sets the flag, since joining its own thread
                    // would block forever.
                    if (loopThread == Thread.CurrentThread) { Exit = !value; return; }
                    loopThread?.Join();
                    Exit = false; StartThread();
                }
                Exit = !value;
            }
        }
    }
}
