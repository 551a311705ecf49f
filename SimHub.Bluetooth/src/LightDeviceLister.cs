/*
 * Accepts a scanned device as a light when a service UUID's lowercase text contains "ffd5", or
 * failing that "ffe0"; otherwise it returns null, and the device is only listed as scanned.
 */
using System.Linq;

namespace SimHub.Bluetooth
{
    public class LightDeviceLister : DeviceLister
    {
        protected override BTGattService CheckServices(BTDevice device)
        {
            var service = device.Services.FirstOrDefault(i => i.Uuid.ToString().Contains("ffd5"));
            if (device.Services.Any(i => i.Uuid.ToString().Contains("ffd5")))
                return service;

            service = device.Services.FirstOrDefault(i => i.Uuid.ToString().Contains("ffe0"));
            if (service != null)
                return service;

            return null;
    }
    }
}
