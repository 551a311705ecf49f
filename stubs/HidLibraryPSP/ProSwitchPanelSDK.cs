// Stand-in for HidLibraryPSP (a fork of the HidLibrary HID access library), holding only what
// ProSwitchPanelSDK calls. There is no HID backend here: the enumerator lists only the devices that
// were plugged into HidFastReadEnumerator.PluggedDevices (none unless a test adds its own device).
using System;
using System.Collections.Generic;
using System.Linq;

namespace HidLibraryPSP
{
    /// <summary>
    /// Raw bytes of one read together with how the read ended.
    /// </summary>
    public class HidDeviceData
    {
        public enum ReadStatus
        {
            Success = 0,
            NotConnected = 5
        }

        public HidDeviceData(ReadStatus status)
        {
            Data = new byte[] { };
            Status = status;
        }

        public HidDeviceData(byte[] data, ReadStatus status)
        {
            Data = data;
            Status = status;
        }

        public byte[] Data { get; private set; }

        public ReadStatus Status { get; private set; }
    }

    /// <summary>
    /// One HID report: the report id and the data bytes that follow it.
    /// </summary>
    public class HidReport
    {
        private byte[] data = new byte[] { };

        public HidReport(int reportSize)
        {
            Array.Resize(ref data, reportSize - 1);
        }

        /// <summary>
        /// The first byte read is the report id; the rest, cut or padded to reportSize - 1, is Data.
        /// </summary>
        public HidReport(int reportSize, HidDeviceData deviceData)
        {
            ReadStatus = deviceData.Status;
            Array.Resize(ref data, reportSize - 1);
            if (deviceData.Data != null && deviceData.Data.Length > 0)
            {
                ReportId = deviceData.Data[0];
                Array.Copy(deviceData.Data, 1, data, 0, Math.Min(deviceData.Data.Length - 1, reportSize - 1));
            }
        }

        public HidDeviceData.ReadStatus ReadStatus { get; private set; }

        public byte ReportId { get; set; }

        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }
    }

    /// <summary>
    /// Vendor and product id of a device.
    /// </summary>
    public class HidDeviceAttributes
    {
        public HidDeviceAttributes(int vendorId, int productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }

        public int VendorId { get; private set; }

        public int ProductId { get; private set; }
    }

    public interface IHidDevice : IDisposable
    {
        bool IsOpen { get; }

        bool IsConnected { get; }

        HidDeviceAttributes Attributes { get; }

        void OpenDevice();

        void CloseDevice();

        /// <summary>
        /// Fills data with the serial number string as the device gives it (UTF-16, zero terminated).
        /// </summary>
        bool ReadSerialNumber(out byte[] data);

        bool WriteReportSync(HidReport report);
    }

    public interface IHidFastReadDevice : IHidDevice
    {
        /// <summary>
        /// Blocks until the device sends a report or the device is gone.
        /// </summary>
        HidReport FastReadReport();
    }

    /// <summary>
    /// Lists the attached HID devices of a vendor and product ids.
    /// </summary>
    public class HidFastReadEnumerator
    {
        /// <summary>
        /// The devices this stand-in treats as attached; there is no real bus behind it.
        /// </summary>
        public static List<IHidDevice> PluggedDevices { get; } = new List<IHidDevice>();

        public IEnumerable<IHidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            lock (PluggedDevices)
            {
                return PluggedDevices
                    .Where(i => i.IsConnected && i.Attributes.VendorId == vendorId && (productIds.Length == 0 || productIds.Contains(i.Attributes.ProductId)))
                    .ToList();
            }
        }
    }
}
