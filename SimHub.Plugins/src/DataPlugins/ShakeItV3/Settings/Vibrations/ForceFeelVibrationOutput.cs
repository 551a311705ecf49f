/*
 * Drives up to eight vibration channels of a device reached through ForceFeelAccess. While the
 * device is closed, each Apply retries opening it at most once every five seconds. Every channel
 * value is queued, and the largest sample from the last 31 milliseconds is sent, so short peaks
 * are held long enough to reach the device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class ForceFeelVibrationOutput : VibrationOutput
    {
        protected override void Close()
        {
            ForceFeel.Close();
        }

        private ForceFeelAccess ForceFeel = new ForceFeelAccess();

        /// <summary>
        /// Starts at DateTime.MinValue, so the first Apply tries to open at once.
        /// </summary>
        private DateTime lastAttempt;

        private Dictionary<int, Queue<KeyValuePair<DateTime, double>>> OutputQueue = new Dictionary<int, Queue<KeyValuePair<DateTime, double>>>();

        public ForceFeelVibrationOutput(VibrationChannelSettings output) : base(output)
        {
        }

        #region Override
        protected override void Apply(double[] values)
        {
            if (!ForceFeel.IsOpen)
            {
                if ((DateTime.Now - lastAttempt).TotalSeconds > 5)
                {
                    if (Process.GetProcessesByName("HFS").Any())
                    {
                        (output as PadChannelSettings).ErrorMessage = "HFS is running and will conflict";
                    }
                    ForceFeel.Open();
                    lastAttempt = DateTime.Now;
                }
            }
            if (ForceFeel.IsOpen)
            {
                (output as PadChannelSettings).ErrorMessage = null;
            }
            var now = DateTime.Now;
            // This is the cutoff for the hold window. Example: samples of 40 at 0 ms and 80 at 10
            // ms, then 30 at 20 ms, sends 80. A call at 45 ms has a cutoff of 14 ms, so both old
            // samples are dropped.
            var olDate = now.AddMilliseconds(-31);
            for (int i = 0; i < 8; i++)
            {
                if (values.Length > i)
                {
                    var queue = OutputQueue.GetOrAdd(i, () => new Queue<KeyValuePair<DateTime, double>>(), false);
                    queue.Enqueue(new KeyValuePair<DateTime, double>(now, values[i]));
                    // The queue is never empty here because a sample was just added.
                    while (olDate > queue.Peek().Key)
                    {
                        queue.Dequeue();
                    }
                    // The cast to uint drops the fraction, so 52.9 is sent as 52.
                    ForceFeel.SetVibration(i, (uint)queue.Max(x => x.Value));
                }
                else
                {
                    ForceFeel.SetVibration(i, 0);
                }
                ForceFeel.UpdateDevice();
            }
            (output as PadChannelSettings).Connected = IsOpen;
        }
        #endregion

        #region Status
        public bool IsOpen => ForceFeel.IsOpen;
        #endregion

    }
}
