using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using HidLibraryPSP;

namespace SimHub.Tests.ProSwitchPanelSDK
{
    /// <summary>
    /// A Pro Switch Panel on the stand-in HID bus: keeps every report written to it and hands out the
    /// button reports a test queues.
    /// </summary>
    internal class TestPanelDevice : IHidFastReadDevice
    {
        private readonly string serial;
        /// <summary>
        /// Reports queued by Press wait here until the manager's read loop takes them.
        /// </summary>
        private readonly BlockingCollection<byte[]> incoming = new BlockingCollection<byte[]>();

        public TestPanelDevice(string serial, int productId = 3190)
        {
            this.serial = serial;
            // Vendor id, then product id. Tests pass another product id to get a second kind of
            // panel.
            Attributes = new HidDeviceAttributes(22368, productId);
        }

        public List<byte[]> Written { get; } = new List<byte[]>();

        public bool IsOpen { get; private set; }

        public bool IsConnected { get; set; } = true;

        public HidDeviceAttributes Attributes { get; }

        public void OpenDevice() => IsOpen = true;

        public void CloseDevice() => IsOpen = false;

        /// <summary>
        /// Once adding is complete and the queue is empty, FastReadReport stops waiting and reports
        /// NotConnected.
        /// </summary>
        public void Dispose() => incoming.CompleteAdding();

        public bool ReadSerialNumber(out byte[] data)
        {
            // The serial goes in as UTF-16, and the zero bytes after it end the string. A serial
            // longer than 127 characters does not fit.
            data = new byte[254];
            Encoding.Unicode.GetBytes(serial).CopyTo(data, 0);
            return true;
        }

        public bool WriteReportSync(HidReport report)
        {
            // The manager writes from its own thread while the test reads, so access is locked.
            lock (Written)
                Written.Add(report.Data);
            return true;
        }

        public byte[][] TakeWritten()
        {
            lock (Written)
            {
                var all = Written.ToArray();
                Written.Clear();
                return all;
            }
        }

        /// <summary>
        /// Queues an input report: report id 0, then the data bytes (buttons from data byte 2).
        /// </summary>
        public void Press(params int[] nativeButtons)
        {
            // 9 bytes: report id 0, then 8 data bytes. Native 4 sets byte 3, bit 4 (0x10). Only
            // buttons 0 to 47 fit.
            var data = new byte[9];
            foreach (var b in nativeButtons)
                data[1 + 2 + b / 8] |= (byte)(1 << (b % 8));
            // Pressing nothing queues an all-zero report, which reads as a release.
            incoming.Add(data);
        }

        public HidReport FastReadReport()
        {
            // No report within 5 seconds reads as NotConnected.
            if (incoming.TryTake(out var bytes, 5000))
                return new HidReport(9, new HidDeviceData(bytes, HidDeviceData.ReadStatus.Success));
            return new HidReport(9, new HidDeviceData(HidDeviceData.ReadStatus.NotConnected));
        }
    }
}
