// Stand-in for HidLibrary (HID device access), holding only what 036's ShakeIt Jalnerio output calls.
// There is no HID backend here: the enumerator lists only the devices added to HidDevices.PluggedDevices
// (none unless a test adds its own device).
using System.Collections.Generic;
using System.Linq;

namespace HidLibrary
{
    public class HidDeviceCapabilities
    {
        public short OutputReportByteLength { get; set; }
    }

    /// <summary>
    /// One HID device; the reports written to it are kept in WrittenReports.
    /// </summary>
    public class HidDevice : System.IDisposable
    {
        public bool IsOpen { get; private set; } = true;

        public void Dispose()
        {
            IsOpen = false;
        }

        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public HidDeviceCapabilities Capabilities { get; } = new HidDeviceCapabilities();
        public List<byte[]> WrittenReports { get; } = new List<byte[]>();

        public bool Write(byte[] data, int timeout)
        {
            WrittenReports.Add((byte[])data.Clone());
            return true;
        }
    }

    public static class HidDevices
    {
        public static List<HidDevice> PluggedDevices { get; } = new List<HidDevice>();

        public static IEnumerable<HidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            return PluggedDevices.Where(d => d.VendorId == vendorId && (productIds.Length == 0 || productIds.Contains(d.ProductId))).ToList();
        }
    }
}
