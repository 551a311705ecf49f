/*
 * Publishes one device, CP-S Formula, through the attribute-marked GetDevices iterator. Its
 * factory pairs a USBD480-style display that has no LEDs or touch with a 16-LED module driven by
 * the standard protocol.
 */
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Regisry
{
    public class CPSRegistry : IDeviceDescriptorsRegistry
    {
        [DeviceDescriptorsProvider]
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // The LED module's VID 9045 and PID 32913 are the same pair the USB detection request
            // matches, and the split 3 + 10 + 3 adds up to the 16 LEDs, so change them together.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "F28FF0B3-E60E-4DA1-A120-2AAEF333B6B7",
                MaximumInstances = 1,
                Name = "CP-S Formula",
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch { IsFixedOrientationLegacy = true }),
                        new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("-", "CP-S Formula", 16) { PID = 32913, VID = 9045 }
                        .SetLedSplit(
                        new LedSplit(new[] {
                            3, 10, 3
                        })))),
                Brand = Brands.BrandCPS, //this will pickup the logo
                DetectionDescriptor = new USBRequest(vid: 9045, pid: 32913, false)

            };
        }
    }
}
