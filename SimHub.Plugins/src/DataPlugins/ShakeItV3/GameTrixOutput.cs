/*
 * Drives a vibration seat through an IUberwoorf object and runs every seat call on the WPF
 * application dispatcher, blocking until it finishes. SendEffects opens the seat lazily. It
 * retries at most every five seconds while closed, and stops retrying once a COMException marks
 * the drivers as not installed. On open it creates one effect and one simple vibration per zone
 * and keeps their handles by zone index. Each call then updates the six zones from the first six
 * data values. Dispose closes the seat on the dispatcher and drops the reference.
 */
using log4net;
using log4net.Core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    public class GameTrixOutput
    {
        public bool IsOpen { get; private set; }

        private DateTime lastAttempt = new DateTime();
        private Dictionary<int, int> effects = new Dictionary<int, int>();
        private IUberwoorf seat = null;
        private bool notInstalled = false;
        /// <summary>
        /// Both handle arrays run parallel to zones: slot i holds the handles created for zones[i].
        /// </summary>
        private int[] vibrationHandles = new int[6];
        private int[] effectHandles = new int[6];

        /// <summary>
        /// Zone bit masks: the combined constants are sums of the single zones, e.g. UW_SIT = 512 +
        /// 2 = 514, UW_LEFT = 512 + 1024 + 2048 = 3584, and UW_ALL_ZONES = 3584 + 14 = 3598.
        /// </summary>
        private const int UW_SIT_LEFT = 512;
        private const int UW_SIT_RIGHT = 2;
        private const int UW_BACK_LOW_LEFT = 1024;
        private const int UW_BACK_LOW_RIGHT = 4;
        private const int UW_BACK_MID_LEFT = 2048;
        private const int UW_BACK_MID_RIGHT = 8;
        private const int UW_LEFT = 3584;
        private const int UW_RIGHT = 14;
        private const int UW_SIT = 514;
        private const int UW_BACK_LOW = 1028;
        private const int UW_BACK_MID = 2056;
        private const int UW_ALL_ZONES = 3598;

        /// <summary>
        /// The order here fixes the channel mapping: data[0] drives sit left, data[1] sit right,
        /// and so on up to back mid right.
        /// </summary>
        public static int[] zones = new int[] { UW_SIT_LEFT, UW_SIT_RIGHT, UW_BACK_LOW_LEFT, UW_BACK_LOW_RIGHT, UW_BACK_MID_LEFT, UW_BACK_MID_RIGHT };

        public void Dispose()
        {
            try
            {
                if (this.seat != null)
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        this.seat.uwClose();
                    }, DispatcherPriority.Send).Wait();
                    this.seat = null;
                }
            }
            catch { }
        }

        public void SendEffects(List<Double> data)
        {
            if (!this.IsOpen && !this.notInstalled && (DateTime.Now - this.lastAttempt).TotalSeconds > 5.0)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        // The timestamp is set before opening, so a failed attempt still delays
                        // the next one by five seconds.
                        this.lastAttempt = DateTime.Now;
                        this.seat = new Uberwoorf();
                        int result = 0;
                        this.seat.uwOpen(out result);
                        // seat stays assigned even when result is nonzero, so the update loop
                        // below runs whenever a seat object exists, whatever IsOpen says.
                        this.IsOpen = result == 0;
                        for (int i = 0; i < zones.Length; i++)
                        {
                            int fRow;
                            this.seat.uwCreateEffect(out fRow);
                            int vibrationRow;
                            this.seat.uwSetSimpleVibration(fRow, zones[i], 0, 1000, 100, out vibrationRow);
                            this.seat.uwStartEffect(fRow, 1);
                            this.vibrationHandles[i] = vibrationRow;
                            this.effectHandles[i] = fRow;
                        }
                    }
                    catch (COMException e)
                    {
                        // After this, notInstalled blocks every later open attempt for the life of
                        // this object.
                        Logging.Current.Info("Jetseat drivers not installed : " + e.ToString());
                        this.notInstalled = true;
                    }
                    catch (Exception e)
                    {
                        Logging.Current.Info(e);
                    }
                }, DispatcherPriority.Send).Wait();
            }
            if (this.seat != null)
            {
                for (int i = 0; i < zones.Length; i++)
                {
                    if (data.Count > i)
                    {
                        // Truncating cast, e.g. 37.8 becomes 37.
                        this.SetVibration(i, (int)data[i]);
                    }
                    else
                    {
                        this.SetVibration(i, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Each zone update is its own blocking dispatcher call, so one SendEffects makes six of
        /// them.
        /// </summary>
        private void SetVibration(int index, int amplitude)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The amplitude is scaled to a byte by 2.55, e.g. 40 gives 102 and 100 gives 255.
                this.seat.uwUpdateSimpleVibration(this.effectHandles[index], this.vibrationHandles[index], zones[index], 0, 1000, (byte)Math.Round(amplitude * 2.55));
                this.seat.uwStartEffect(this.effectHandles[index], 1);
            }, DispatcherPriority.Send).Wait();
        }
    }
}
