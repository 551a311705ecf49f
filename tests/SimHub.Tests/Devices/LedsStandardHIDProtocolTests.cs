using System.Collections.Generic;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder;
using Xunit;

namespace SimHub.Tests.Devices
{
    /// <summary>
    /// The standard HID LED interface of a device definition: what it tells its screen when the ids it scans for change.
    /// </summary>
    public class LedsStandardHIDProtocolTests
    {
        [Fact]
        public void ChangingTheUsageOrTheUsbIdsTellsTheScreenThatTheMatchesChanged()
        {
            var protocol = new LedsStandardHIDProtocol();
            var changed = new List<string>();
            protocol.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            protocol.HIDUsagePage = 0xFF01;
            Assert.Subset(new HashSet<string>(changed), new HashSet<string> { "HIDUsagePage", "ValidMatches", "InvalidMatches", "TotalMatches", "Matches" });

            changed.Clear();
            protocol.DeviceDetection.Pid = 0x1234;
            Assert.Contains("Matches", changed);

            changed.Clear();
            protocol.HIDUsagePage = 0xFF01;
            Assert.Empty(changed);
        }
    }
}
