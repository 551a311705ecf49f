/*
 * Registers one standalone display device type that can have up to 99 instances. It is detected
 * only through its screen, with no USB detection descriptor.
 */
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Registry
{
    internal class PrintedSimRacingDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Factory returns a bare bitmap display with default settings, not a composite,
            // because this device has no LED module.
            yield return new DeviceDescriptor() { 
                DeviceTypeID = "C70861F8-9C60-4BCA-9A81-0B9B85603F27", Name = "Printed Sim Racing Sim Screen 5.0 / 6.8 Dashboard", MaximumInstances = 99,
                Factory = () => new BitmapDisplayDevice<OutputPlugins.GraphicalDash.DALRATRASettings>(new OutputPlugins.GraphicalDash.DALRATRASettings()),
                Brand = Brands.BrandPrintedSimRacing,
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenStandalone
            };
        }
    }
}
