/*
 * Sends a fan speed to a HID device selected by vendor and product ID and, optionally, by serial
 * number. SendToFan reconnects when no device is open and maps a 0–100 speed onto the device
 * scale. It keeps a short idle speed after the fan stops, and it writes only when the value
 * differs from the last one sent. The static FanCount counts live instances created with fanPlugin
 * set; while any exist, instances without it send nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using HidSharp;

namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    public class HSROutput
    {
        public bool fanPlugin { get; set; } = false;

        /// <summary>
        /// Last speed written, as text. It is cleared whenever nothing reached the device, so the
        /// next call writes again.
        /// </summary>
        private string lastFanaValues = "";

        public string SerialNumber { get; }


        public static int FanCount { get; private set; }

        public void Reset()
        {
            lastFanaValues = "";
        }

        public bool ConnectionStatus { get; private set; } = false;

        private HidStream _device;
        private DateTime lastFanaTry = DateTime.MinValue;
        private DateTime lastNonZero = DateTime.MinValue;

        /// <summary>
        /// Stays null until the first failed lookup, so "not found" is logged once per run of
        /// failures and again after a successful connect.
        /// </summary>
        private bool? notfound = null;

        public HSROutput(bool fanPlugin, string serialNumber)
        {
            this.fanPlugin = fanPlugin;
            SerialNumber = serialNumber;
            if (this.fanPlugin)
            {
                FanCount++;
            }
        }

        public static List<string> GetDevices()
        {
            var list = new List<string>();
            // Devices whose serial number cannot be read are skipped, ones reporting none show as
            // "N/A", and duplicate serial numbers are merged.
            var devices = DeviceList.Local.GetHidDevices(1240, 0x6909);
            foreach (var device in devices)
            {
                try
                {
                    var sn = GetSn(device);
                    list.Add(sn);
                }
                catch
                {


                }
            }
            return list.Distinct().ToList();
        }

        private static string GetSn(HidDevice device)
        {
            return device.GetSerialNumber() ?? "N/A";
        }

        public void SendToFan(double fanbspeed, bool noIdling)
        {
            try
            {
                // Lookups run at most once every 10 seconds while no device is open; a null
                // SerialNumber takes the first matching device.
                if (_device == null && lastFanaTry.AddSeconds(10) < DateTime.Now)
                {
                    lastFanaTry = DateTime.Now;

                    var device = DeviceList.Local.GetHidDevices(1240, 0x6909).FirstOrDefault(i => SerialNumber == null || GetSn(i) == SerialNumber);
                    if (device is object && device.TryOpen(out _device))
                    {
                        Logging.Current.Info("HRS fan connected");
                        ConnectionStatus = true;
                        notfound = null;
                    }
                    else
                    {
                        if (notfound == null)
                        {
                            Logging.Current.Info("HRS fan not found");
                        }
                        notfound = true;
                        ConnectionStatus = false;
                    }
                }
                if (!fanPlugin && FanCount > 0)
                {
                    lastFanaValues = "";
                    return;
                }

                // The 0..100 input maps to 0..754 with truncation: 50 gives 377, and 1 gives 7,
                // which the check below raises to 21.
                var fSpeed = (int)(fanbspeed / 100.0 * 754);
                if (fSpeed > 0) lastNonZero = DateTime.Now;
                // Unless noIdling is set, a drop to 0 within 2 seconds of the last nonzero speed
                // keeps the fan at 21.
                if (!noIdling && fSpeed == 0)
                {
                    if ((DateTime.Now - lastNonZero).TotalSeconds < 2)
                    {
                        fSpeed = 21;
                    }
                }
                if (fSpeed > 0 && fSpeed < 21)
                {
                    fSpeed = 21;
                }
                var concatenatedValuesToSend = string.Format("{0}", fSpeed);
                if (lastFanaValues == concatenatedValuesToSend) return;
                lastFanaValues = concatenatedValuesToSend;
                if (_device != null)
                {
                    // Byte 0 stays 0, byte 1 is 0x11, and bytes 2-3 hold the speed low byte first,
                    // so 377 gives 0x79 then 0x01.
                    byte[] data = new byte[64];
                    data[1] = 0x11;
                    data[2] = (byte)((fSpeed) & 0xff);
                    data[3] = (byte)(((fSpeed) >> 8) & 0xff);
                    _device.Write(data);
                }
                else
                {
                    lastFanaValues = "";
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex);
                try
                {
                    if (_device != null)
                    {
                        _device.Dispose();
                    }
                }
                catch
                {

                }
                // Dropping the handle makes the next call try to reconnect, subject to the
                // 10-second spacing.
                _device = null;
                lastFanaValues = "";
            }
        }

        internal void Dispose()
        {
            // Must be called once per instance so that FanCount stays matched with the
            // constructor's increment.
            if (fanPlugin)
            {
                FanCount--;
            }
            if (_device != null)
            {
                try
                {
                    if (_device != null)
                    {
                        _device.Dispose();
                    }
                }
                catch
                {

                }
                _device = null;
                lastFanaValues = "";
            }
        }
    }
}
