/*
 * Declares the one Heusinkveld LED module SimHub can detect. It allows at most one instance, is
 * recognised through a USB request, and its factory builds an LED module device from
 * Heusinkveld-specific settings.
 */
using SimHub.Plugins.Devices.Registry.Heusinkveld;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Regisry;

public class HeusinkveldDevicesRegistry : IDeviceDescriptorsRegistry
{
    public IEnumerable<DeviceDescriptor> GetDevices()
    {
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "AF5FF6B4-827E-4EC8-94F2-F797A6EDB400",
            MaximumInstances = 1,
            Name = "Heusinkveld One",
            Factory = () =>
            {
                // Each factory call builds a new device with a fresh settings object.
                return new LedModuleDevice(new HeusinkveldOneLedModuleSettings());
            },
            Brand = Brands.BrandHeusinkveld,
            DetectionDescriptor = new USBRequest(12471, 4104, false)
        };
    }
}
