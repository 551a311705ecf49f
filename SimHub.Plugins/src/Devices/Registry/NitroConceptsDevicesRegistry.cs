/*
 * Describes two USB devices under one brand, an LED box and a wind box. GetDevices yields one
 * descriptor for each, and each descriptor pairs a fixed type ID with a USB vendor/product match.
 * Each descriptor's factory builds the device object only when it is invoked. Both devices share
 * vendor 0x3367 and differ only by product ID.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Device;
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using SimHub.Plugins.Devices.Regisry;

namespace SimHub.Plugins.Devices.Registry
{
    internal class NitroConceptsDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Because this is an iterator, every enumeration creates new descriptor instances.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "256F6889-D14F-4CC8-87A6-3B1417D1E762",
                MaximumInstances = 99,
                Name = "Nitro Concepts IMMERSION LED Box",
                Brand= Brands.BrandNitroConcepts,
                Factory = () =>
                {
                    // The 130 LEDs form one split, and the settings repeat the VID/PID that the
                    // detection request matches.
                    return new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("-", "Nitro Concepts IMMERSION LED Box", 130) { VID = 0x3367, PID = 0x5080 }.SetLedSplit(new LedSplit(130)).EnableSerialNumbers());
                },
                CanExportAsPreset = true,
                DetectionDescriptor = new USBRequest(0x3367, 0x5080, false)
            };
            // Unlike the LED box, this descriptor leaves CanExportAsPreset unset.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "783E93F2-C613-4FE3-B132-2920AE5D3A49",
                MaximumInstances = 99,
                Name = "Nitro Concepts IMMERSION Wind Box",
                Factory = () => new WindDevice(new NitroConceptsImmersionWindBoxManager()),
                Brand = Brands.BrandNitroConcepts,
                DetectionDescriptor = new USBRequest(0x3367, 0x5081, false)
            };
        }
    }
}
