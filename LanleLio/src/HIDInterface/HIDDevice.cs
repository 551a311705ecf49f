using HidSharp;
using System;
using System.Linq;

namespace LanleLio.HIDInterface
{
    /// <summary>
    /// One HID interface as found by HIDDevice.getConnectedDevices.
    /// </summary>
    public class interfaceDetails
    {
        public string devicePath { get; set; }
        public int VID { get; set; }
        public int PID { get; set; }
        /// <summary>
        /// Output report length in bytes, report id included.
        /// </summary>
        public int OUT_reportByteLength { get; set; }
    }

    /// <summary>
    /// A HID interface opened by its device path for writing output reports.
    /// </summary>
    public class HIDDevice : IDisposable
    {
        private readonly HidStream stream;

        public static interfaceDetails[] getConnectedDevices(int vid, int pid)
        {
            return DeviceList.Local.GetHidDevices(vid, pid).Select(i => new interfaceDetails
            {
                devicePath = i.DevicePath,
                VID = i.VendorID,
                PID = i.ProductID,
                OUT_reportByteLength = i.GetMaxOutputReportLength(),
            }).ToArray();
        }

        /// <summary>
        /// Throws when no connected interface has that path or it cannot be opened; useAsyncReads is
        /// kept for callers, reads are not used here.
        /// </summary>
        public HIDDevice(string devicePath, bool useAsyncReads)
        {
            var device = DeviceList.Local.GetHidDevices().FirstOrDefault(i => i.DevicePath == devicePath);
            if (device == null)
            {
                throw new InvalidOperationException($"No HID device at {devicePath}");
            }
            stream = device.Open();
        }

        /// <summary>
        /// Writes one output report; the buffer starts with the report id.
        /// </summary>
        public void write(byte[] data)
        {
            stream.Write(data);
        }

        public void close()
        {
            stream.Close();
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
