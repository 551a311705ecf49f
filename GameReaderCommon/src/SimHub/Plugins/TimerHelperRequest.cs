/*
 * Lets independent callers share one request for a finer Windows timer resolution. Each
 * TimerHelperRequest instance is a handle: Start registers it in a static set and Stop removes it.
 * The first registration raises the resolution through winmm and ntdll, and removing the last
 * handle restores the resolution recorded at Init. Init must run before any Start. It records that
 * initial resolution and launches a background thread that periodically checks whether the
 * resolution has coarsened and reapplies it; a power-mode change triggers the same check. All
 * shared state sits behind one static lock.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace SimHub.Plugins
{
    public class TimerHelperRequest
    {
        public class InvisibleForm : Form
        {
            /// <summary>
            /// A 10 by 10 pixel tool window placed at 10,10 with zero opacity, no taskbar entry and
            /// no control box, so it exists as a window without being visible.
            /// </summary>
            public InvisibleForm()
            {
                this.Text = "SimHub";
                this.Width = 10;
                this.Height = 10;
                StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                this.Left = 10;
                this.Top = 10;
                ShowInTaskbar = false;
                FormBorderStyle = FormBorderStyle.FixedToolWindow;
                MinimizeBox = false;
                MaximizeBox = false;
                ControlBox = false;
                Opacity = 0;
                TopMost = true;
            }
        }

        /// <summary>
        /// The started flag is per instance. Start and Stop write it only while holding a lock on
        /// the instance.
        /// </summary>
        private bool isStarted = false;

        public bool IsStarted
        {
            get
            {
                return isStarted;
            }
        }

        public void TryStart()
        {
            // This check runs without the lock. Start repeats it under the lock, so two racing
            // callers still register the handle only once.
            if (IsStarted)
                return;

            Start();
        }

        public void Start()
        {
            lock (this)
            {
                if (IsStarted)
                    return;

                isStarted = true;

                // The instance lock is held while TimerHelper takes its static lock, so the
                // instance lock is always taken first.
                TimerHelper.SetHighClockResolution(this);
            }
        }

        /// <summary>
        /// Must run before Start. Each call also starts another keep-alive thread and adds another
        /// PowerModeChanged subscription.
        /// </summary>
        public static void Init()
        {
            TimerHelper.Init();
        }

        public void Stop()
        {
            lock (this)
            {
                if (!isStarted)
                    return;

                isStarted = false;

                TimerHelper.StopHighClockResolution(this);
            }
        }

        // api calls into ntdll to set the windows kernel timer resolution directly
        private static class TimerHelperNative
        {
            [DllImport("ntdll.dll", SetLastError = true)]
            private static extern uint NtSetTimerResolution(uint desiredResolution, bool setResolution, ref uint currentResolution);

            [DllImport("ntdll.dll", SetLastError = true)]
            internal static extern int NtQueryTimerResolution(out int MaximumResolution, out int MinimumResolution, out int CurrentResolution);

            [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", SetLastError = true)]
            public static extern uint TimeBeginPeriod(uint uMilliseconds);

            [DllImport("winmm.dll", EntryPoint = "timeEndPeriod", SetLastError = true)]
            public static extern uint TimeEndPeriod(uint uMilliseconds);

            internal static int GetMinResolution()
            {
                NtQueryTimerResolution(out _, out int MinimumResolution, out _);

                return MinimumResolution;
            }

            internal static int GetCurrentResolution()
            {
                NtQueryTimerResolution(out _, out _, out int CurrentResolution);

                return CurrentResolution;
            }

            internal static void ClearResolution(int initialResolution)
            {
                uint CurrentResolution = 0;

                // Passing false as the set flag withdraws this process's earlier ntdll request
                // rather than setting a new value.
                NtSetTimerResolution((uint)initialResolution, false, ref CurrentResolution);
            }

            internal static void SetResolution(int targetResolution)
            {
                uint CurrentResolution = 0;

                NtSetTimerResolution((uint)targetResolution, true, ref CurrentResolution);
            }

        }

        private class TimerHelper
        {
            static object lockObj = new object();
            /// <summary>
            /// Active handles. The HashSet counts a handle only once, and its count decides when
            /// the resolution is raised or restored.
            /// </summary>
            static HashSet<TimerHelperRequest> requests = new HashSet<TimerHelperRequest>();

            public static int MaximumResolution;
            public static int MinimumResolution;
            public static int InitialResolution;
            private static DateTime lastKeepAlive;
            /// <summary>
            /// This is the value the keep-alive check compares against.
            /// </summary>
            private static int lastTargetResolution;

            public static void Init()
            {
                TimerHelperNative.NtQueryTimerResolution(out MaximumResolution, out MinimumResolution, out InitialResolution);
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

                // The loop runs for the life of the process. Because it is a background thread, it
                // does not keep the process running.
                KeepAliveThread = new Thread(() => {
                    while (true)
                    {
                        // After a thread check, the 9 second guard in ResolutionKeepAlive makes a
                        // power-mode check within the next 9 seconds do nothing, and the reverse
                        // also holds.
                        Thread.Sleep(10000);

                        ResolutionKeepAlive();
                    }
                });

                KeepAliveThread.IsBackground = true;
                KeepAliveThread.Start();
            }

            private static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
            {
                lock (lockObj)
                {
                    if (requests.Count > 0)
                    {
                        Logging.Current.Debug("Re-requesting high windows timer resolution after power mode change");
                        ResolutionKeepAlive();
                    }
                }
            }

            public static bool Active
            {
                get
                {
                    lock (lockObj)
                    {
                        return requests.Count > 0;
                    }
                }
            }

            public static Thread KeepAliveThread { get; private set; }

            public static void StopHighClockResolution(TimerHelperRequest request)
            {
                lock (lockObj)
                {
                    requests.Remove(request);

                    // The resolution is restored only when the last handle leaves; while others
                    // remain registered it stays raised.
                    if (requests.Count <= 0)
                    {
                        Logging.Current.Debug("Releasing high windows timer resolution");
                        StopHighClockResolutionInternal();
                    }
                }
            }

            private static void StopHighClockResolutionInternal()
            {
                // Undoes both requests made in SetHighResolutionInternal: the ntdll resolution and
                // the 1 ms winmm period, which pairs with the earlier TimeBeginPeriod(1).
                TimerHelperNative.ClearResolution(InitialResolution);

                TimerHelperNative.TimeEndPeriod(1);

                int CurrentTimerResolution = TimerHelperNative.GetCurrentResolution();

                Logging.Current.Info($"Windows Timer resolution: Current resolution after restoring timer is {CurrentTimerResolution}");
            }

            private static void SetHighResolutionInternal()
            {
                TimerHelperNative.TimeBeginPeriod(1);

                int CurrentTimerResolution = TimerHelperNative.GetCurrentResolution();

                int MinimumResolution = TimerHelperNative.GetMinResolution();

                // Values are in 100 ns units. A reported minimum of 2500 gives a target of 5000
                // (0.5 ms). A minimum of 15600 gives 15600 and also logs the warning, since it is
                // at least 10000.
                int targetResolution = Math.Max(MinimumResolution, 5000);

                if (MinimumResolution >= 10000)
                {
                    Logging.Current.Warn($"Windows Timer resolution: System minimum timer resolution is high {MinimumResolution}, setting to {targetResolution}.");
                }

                // Recorded before the call, so the keep-alive compares against the value
                // requested, not the value granted.
                lastTargetResolution = targetResolution;

                TimerHelperNative.SetResolution(targetResolution);

                int CurrentTimerResolution2 = TimerHelperNative.GetCurrentResolution();

                Logging.Current.Info($"Windows Timer resolution: Current resolution after starting is {CurrentTimerResolution2} for a target of {targetResolution} (was {CurrentTimerResolution} before)");
            }
            public static void SetHighClockResolution(TimerHelperRequest source)
            {
                lock (lockObj)
                {
                    // Add returns false for a handle already registered, so a duplicate changes
                    // nothing.
                    if (requests.Add(source))
                    {
                        if (requests.Count == 1)
                        {
                            Logging.Current.Info("Requesting high windows timer resolution (initial)");
                            SetHighResolutionInternal();
                        }
                        else
                        {
                            Logging.Current.Debug("Windows Timer resolution: Additional high-resolution timer request registered (no change needed).");
                        }
                    }
                }
            }
            public static int CurrentResolution
            {
                get
                {
                    return TimerHelperNative.GetCurrentResolution();
                }
            }

            public static void ResolutionKeepAlive()
            {
                lock (lockObj)
                {
                    if (requests.Count > 0)
                    {
                        // The threshold is 9 seconds rather than 10, so a call made after the
                        // thread's 10 second sleep always passes it.
                        if ((DateTime.UtcNow - lastKeepAlive).TotalSeconds > 9)
                        {
                            lastKeepAlive = DateTime.UtcNow;
                            int current = TimerHelperNative.GetCurrentResolution();
                            // With a target of 5000, a reading of 10000 counts as degraded and
                            // triggers a reapply; a reading of 5000 or less does not.
                            if (current > lastTargetResolution) // NOTE: windows returns smaller number for higher resolution
                            {
                                Logging.Current.Warn($"Windows Timer resolution: Timer resolution degraded to {current} (expected ≤ {lastTargetResolution}). Reapplying.");
                                StopHighClockResolutionInternal();
                                // The restore, the one-second pause and the reapply all run while
                                // holding the static lock, so Start and Stop on any handle can
                                // wait about a second.
                                Thread.Sleep(1000);
                                SetHighResolutionInternal();
                            }
                        }
                    }
                }
            }
        }
    }



}
