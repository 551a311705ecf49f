/*
 * Sends throttle and brake values to pedal hardware over HID, opening the first device that
 * matches either of two product IDs under vendor 3767. Lookups are spaced at least 10 seconds
 * apart while no device is open. A report is written only when the scaled pair differs from the
 * last one sent. Any exception logs the error and disposes the device, so a later call looks it up
 * again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

using HidLibrary;

namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    public class JalnerioOutput
    {
        private string lastFanaValues = "";

        public void Reset()
        {
            lastFanaValues = "";
        }



        public bool ConnectionStatus { get; private set; } = false;
        private HidLibrary.HidDevice _device;
        private DateTime lastFanaTry = DateTime.MinValue;

        public void SendToJalnerio(double brake, double throttle)
        {
            try
            {
                if (_device == null && lastFanaTry.AddSeconds(10) < DateTime.UtcNow)
                {
                    lastFanaTry = DateTime.UtcNow;
                    _device = HidDevices.Enumerate(3767, 6201).FirstOrDefault();
                    if (_device == null)
                    {
                        _device = HidDevices.Enumerate(3767, 6203).FirstOrDefault();
                    }
                    if (_device != null)
                    {
                        Logging.Current.Info("Jalnerio pedals connected");
                        ConnectionStatus = true;
                    }
                    else
                    {
                        Logging.Current.Info("Jalnerio pedals not found");
                        ConnectionStatus = false;
                    }                   
                }
                // Inputs run 0..100 and are scaled to 0..255 with truncation: 50 gives 127 and 100
                // gives 255.
                var fanaThrottleVal = (byte)(int)(throttle * 255 / 100.0);
                var fanaBrakeVal = (byte)(int)(brake * 255 / 100.0);
                var concatenatedValuesToSend = $"{fanaThrottleVal}|{fanaBrakeVal}";
                if (lastFanaValues == concatenatedValuesToSend) return;
                lastFanaValues = concatenatedValuesToSend;
                if (_device != null)
                {
                    // The report is one byte shorter than the output report length. Bytes 1-4 are
                    // a fixed header, byte 5 is throttle and byte 6 is brake, written with a 1000
                    // ms timeout.
                    byte[] data = new byte[_device.Capabilities.OutputReportByteLength - 1];
                    data[1] = 0xF8;
                    data[2] = 0x09;
                    data[3] = 0x01;
                    data[4] = 0x04;
                    data[5] = (byte)(int)(throttle * 255 / 100.0);
                    data[6] = (byte)(int)(brake * 255 / 100.0);
                    _device.Write(data, 1000);
                }
                else
                {
                    // Clearing the cache while no device is open makes the values send as soon as
                    // one connects.
                    lastFanaValues = "";
                }

            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
                Dispose();
            }
        }

        internal void Dispose()
        {
            if (_device != null)
            {
                try
                {
                    _device?.Dispose();
                }
                catch
                {

                }
                _device = null;
            }
        }
    }
}
