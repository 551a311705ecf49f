/*
 * Drives a USB HID fan device, chosen by vendor and product ID and optionally by serial number,
 * through HidSharp. The stream opens lazily on Send, with reopen attempts at most every 10
 * seconds. Any exception while opening or writing closes the stream so that a later call
 * reconnects. Subclasses supply the IDs and encode the two fan speeds in SendValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HidSharp;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public abstract class GenericUSBHIDOutput:IFanUSBOutput
    {
        public string SerialNumber { get; }
        public void Reset()
        {
            lastValues = "";
        }

        /// <summary>
        /// Set true when a device opens and false when a lookup or open fails; an error during
        /// writing does not change it.
        /// </summary>
        public bool ConnectionStatus { get; private set; }

        private string lastValues = "";

        private HidStream _device;
        private DateTime lastTry;
        /// <summary>
        /// Null means no failure has been logged since the last successful open, so "not found" is
        /// logged once per streak of failures.
        /// </summary>
        private bool? notFound;

        public GenericUSBHIDOutput(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public List<string> GetDevices()
        {
            var sns = new List<string>();
            // Collects the serial of each matching device. Devices that report no serial appear as
            // "N/A", devices that throw are skipped, and duplicate serials are merged.
            foreach (var i in DeviceList.Local.GetHidDevices(GetVendorID(), GetProductId()))
            {
                try
                {
                    var sn = GetSn(i);
                    sns.Add(sn);
                }
                catch
                {
                }
            }

            return sns.Distinct().ToList();
        }

        private static string GetSn(HidDevice device)
        {
            return device.GetSerialNumber() ?? "N/A";
        }

        protected void Send(Action<HidStream> action)
        {
            try
            {
                // lastTry starts at DateTime's minimum value, so the first call tries at once.
                // After a failed attempt at 12:00:00, no new attempt is made until after 12:00:10.
                if (_device == null && lastTry.AddSeconds(10) < DateTime.UtcNow)
                {
                    lastTry = DateTime.UtcNow;

                    // A null SerialNumber takes the first matching device, which is how the
                    // enumeration-only instances open nothing in particular.
                    var device = DeviceList.Local.GetHidDevices(GetVendorID(), GetProductId()).FirstOrDefault(i=>SerialNumber == null || GetSn(i) == SerialNumber);
                    if (device != null && device.TryOpen(out _device))
                    {
                        Logging.Current.Info($"{GetType().Name} fan connected");
                        ConnectionStatus = true;
                        notFound = null;
                    }
                    else
                    {
                        if (notFound == null)
                        {
                            Logging.Current.Info($"{GetType().Name} fan not found");
                        }

                        notFound = true;
                        ConnectionStatus = false;
                    }
                }

                if (_device != null)
                {
                    // When the stream is not open, the action is skipped silently and the speeds
                    // are dropped.
                    action?.Invoke(_device);
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex);
                try
                {
                    // Disposal errors are swallowed so that the handle is still cleared. Because
                    // lastTry holds the time of the last attempt, a stream that opened long ago is
                    // retried on the very next call.
                    _device?.Dispose();
                }
                catch
                {

                }
                _device = null;
                lastValues = "";
            }
        }

        protected abstract void SendValues(HidStream _device, double fanbspeed, double fanbspeed2);

        protected abstract int GetProductId();

        protected abstract int GetVendorID();

        public void SendToFan(double fanbspeed, double fanbspeed2, bool noIdling)
        {
            Send((_device) =>
            {
                SendValues(_device, fanbspeed, fanbspeed2);
            });
        }

        public void Dispose()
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
                lastValues = "";

            }
        }
    }
}
