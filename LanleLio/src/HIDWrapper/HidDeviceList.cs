using HidSharp;
using System.Collections.Generic;
using System.Linq;

namespace LanleLio.HIDWrapper
{
    /// <summary>
    /// Lists the connected HID devices of a vendor and product id. The mocks a caller offers stand
    /// for its hardware in development only: no fake device is listed.
    /// </summary>
    public class HidDeviceList
    {
        public HidDeviceList(bool allowMocks)
        {
        }

        public IEnumerable<HidDevice> GetHidDevices(int vendorID, int productID, List<HidMock> mocks = null)
        {
            return DeviceList.Local.GetHidDevices(vendorID, productID).ToList();
        }
    }
}
