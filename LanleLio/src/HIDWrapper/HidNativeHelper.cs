using HidSharp;
using System.Linq;

namespace LanleLio.HIDWrapper
{
    /// <summary>
    /// Capabilities of one HID interface: its first top-level usage and its report lengths.
    /// </summary>
    public struct HidCaps
    {
        public int UsagePage { get; set; }
        public int Usage { get; set; }
        public int InputReportByteLength { get; set; }
        public int OutputReportByteLength { get; set; }
        public int FeatureReportByteLength { get; set; }
    }

    /// <summary>
    /// Reads a HID interface's capabilities from its report descriptor.
    /// </summary>
    public static class HidNativeHelper
    {
        /// <summary>
        /// Null when no connected interface has that path or its descriptor holds no usage.
        /// </summary>
        public static HidCaps? GetHIDCaps(string devicePath)
        {
            var device = DeviceList.Local.GetHidDevices().FirstOrDefault(i => i.DevicePath == devicePath);
            return device == null ? null : GetHIDCaps(device);
        }

        public static HidCaps? GetHIDCaps(HidDevice device)
        {
            var usages = device.GetTopLevelUsages().ToList();
            if (usages.Count == 0)
            {
                return null;
            }
            return new HidCaps
            {
                UsagePage = usages[0].UsagePage,
                Usage = usages[0].Usage,
                InputReportByteLength = device.GetMaxInputReportLength(),
                OutputReportByteLength = device.GetMaxOutputReportLength(),
                FeatureReportByteLength = device.GetMaxFeatureReportLength(),
            };
        }

        public static bool IsMatching(this HidDevice device, int usagePage, int usage)
        {
            var caps = GetHIDCaps(device);
            return caps.HasValue && caps.Value.UsagePage == usagePage && caps.Value.Usage == usage;
        }
    }
}
