using HidSharp;
using LanleLio.HIDWrapper;
using System.Collections.Generic;
using System.Linq;

namespace LanleLio
{
    /// <summary>
    /// LEDs over the standard HID protocol: the device scan used by the device definition builder.
    /// </summary>
    public partial class StandardHIDLedDriver
    {
        /// <summary>
        /// Lists the HID interfaces with the given VID/PID (and serial number, when one is given); an interface
        /// is valid when it has the protocol's usage page and usage. With onlyValid, the others are left out.
        /// </summary>
        public static IEnumerable<HidMatch> ScanDevices(int vid, int pid, string serialNumber, int usagePage, int usage, bool onlyValid = false)
        {
            return DeviceList.Local.GetHidDevices(vid, pid)
                .Where(i => SerialNumbersStore.IsMatchingSerialNumber(serialNumber, i))
                .Select(i => new HidMatch(i, i.IsMatching(usagePage, usage)))
                .Where(i => !onlyValid || i.Valid)
                .ToList();
        }
    }

    /// <summary>
    /// One HID interface found by StandardHIDLedDriver.ScanDevices.
    /// </summary>
    public class HidMatch
    {
        public HidMatch(HidDevice candidate, bool valid)
        {
            Candidate = candidate;
            Valid = valid;
        }

        public HidDevice Candidate { get; }

        public bool Valid { get; }
    }
}
