using HidSharp;
using LanleLio.FakeHid;
using System.Collections.Generic;
using System.Linq;

namespace LanleLio.HIDWrapper
{
    /// <summary>
    /// Lists the connected HID devices of a vendor and product id; a list that allows mocks adds one
    /// fake device per mock the caller offers, while mock devices are enabled.
    /// </summary>
    public class HidDeviceList
    {
        private readonly bool allowMocks;

        /// <summary>
        /// Off unless a developer turns it on to try drivers without their hardware.
        /// </summary>
        public static bool MocksEnabled { get; set; }

        public HidDeviceList(bool allowMocks)
        {
            this.allowMocks = allowMocks;
        }

        public IEnumerable<HidDevice> GetHidDevices(int vendorID, int productID, List<HidMock> mocks = null)
        {
            var devices = DeviceList.Local.GetHidDevices(vendorID, productID).ToList();
            if (allowMocks && MocksEnabled && mocks != null)
            {
                devices.AddRange(mocks.Select(i => (HidDevice)new FakeHidDevice()));
            }
            return devices;
        }
    }
}
