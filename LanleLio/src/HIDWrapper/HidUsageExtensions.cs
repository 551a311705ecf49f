using HidSharp;
using System.Collections.Generic;
using System.Linq;

namespace LanleLio.HIDWrapper
{
    /// <summary>
    /// Top-level usages of a HID interface, read from its report descriptor, and the stream helpers
    /// the drivers share.
    /// </summary>
    public static class HidUsageExtensions
    {
        public static void WriteBytes(this IHIDStreamWrapper wrapper, byte[] data)
        {
            wrapper.Write(data);
        }

        /// <summary>
        /// Each usage as (page, usage), from the descriptor's top-level collections; none when the
        /// descriptor cannot be read.
        /// </summary>
        internal static IEnumerable<(int UsagePage, int Usage)> GetTopLevelUsages(this HidDevice device)
        {
            uint[] usages;
            try
            {
                usages = device.GetReportDescriptor().DeviceItems.SelectMany(i => i.Usages.GetAllValues()).ToArray();
            }
            catch
            {
                usages = new uint[0];
            }
            return usages.Select(i => ((int)(i >> 16), (int)(i & 0xFFFF)));
        }

        /// <summary>
        /// True when the interface has a top-level usage on the given page and usage; a null page or
        /// usage matches any.
        /// </summary>
        public static bool MatchUsage(this HidDevice device, int? usagePage, int? usage)
        {
            if (usagePage == null && usage == null)
            {
                return true;
            }
            return device.GetTopLevelUsages().Any(i => (usagePage == null || i.UsagePage == usagePage) && (usage == null || i.Usage == usage));
        }
    }
}
