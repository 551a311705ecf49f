/*
 * Drives a seat device through ForceFeelAccess. SendEffects reopens the device while it is closed,
 * at most once every five seconds, then writes the first eight data values as channel levels and
 * pushes them to the device. A static handler marks matching serial ports as busy so a serial dash
 * scan leaves them alone. Dispose closes the device and swallows any error.
 */
using Newtonsoft.Json;
using SerialDash;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    public class ForceFeelOutput
    {
        public ForceFeelAccess ForceFeel { get; private set; } = new ForceFeelAccess();
        public bool IsOpen => this.ForceFeel.IsOpen;

        private DateTime lastAttempt = new DateTime();

        public static void SerialDashController_CanBeScanned(object sender, SerialDashController.ScanArgs e)
        {
            if (ForceFeelAccess.IsMatching(e.SerialPortDescription))
            {
                e.BusyReason = "Forcefeel Seat";
                e.PortIsBusy = true;
            }
        }

        public void Dispose()
        {
            try
            {
                if (this.ForceFeel.IsOpen)
                {
                    this.ForceFeel.Close();
                }
            }
            catch
            {
            }
        }

        public void SendEffects(List<Double> data)
        {
            // lastAttempt starts at the DateTime default, so the first call always tries to open;
            // after that a closed device is retried only after more than five seconds.
            if (!this.ForceFeel.IsOpen && (DateTime.Now - this.lastAttempt).TotalSeconds > 5.0)
            {
                this.ForceFeel.Open();
                this.lastAttempt = DateTime.Now;
            }

            // Missing channels are zeroed and values past the eighth are ignored, e.g. three
            // values leave channels 3 to 7 at 0.
            for (int i = 0; i < 8; i++)
            {
                if (data.Count > i)
                {
                    // The cast truncates, so 42.9 is sent as 42.
                    this.ForceFeel.SetVibration(i, (uint)data[i]);
                }
                else
                {
                    this.ForceFeel.SetVibration(i, 0);
                }
                // UpdateDevice runs inside the loop, once per channel, eight times per call.
                this.ForceFeel.UpdateDevice();
            }
        }
    }
}
