/*
 * Registers one wheel twice, under the same name and USB IDs. The first descriptor is deprecated
 * and holds only an LED module. The second names the first as its parent and wraps an identical
 * LED module, together with a LedSerialDeviceExtension, in a CompositeDeviceInstance. Both
 * factories build the LED device the same way: a NeutralLedsMapper from GetRCWGTMapping and a
 * 3+10+3 split over 16 LEDs, with no buttons or encoders (-1).
 */
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using SimHub.Plugins.OutputPlugins.SerialComm;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Regisry
{
    public class RacingComponentsDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Kept with IsDeprecated = true. Its DeviceTypeID is the value the second descriptor
            // uses as ParentDeviceTypeID, so the two strings must stay equal.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "9D4B439E-0A5A-4049-82F8-E6BEC920488C",
                MaximumInstances = 99,
                Name = "Racing Components RCW GT",
                Factory = () => new LedModuleDevice(
                    new LedModuleSettings<StandardProtocolManager>("Racing Components RCW GT", 16, -1, -1, driver: new StandardProtocolManager(GetRCWGTMapping()))
                    {
                        // SetLedSplit is applied to the returned device, not to the settings
                        // object as in the other registries.
                        VID = 0x2341,
                        PID = 0x5760,
                    }).SetLedSplit(new LedSplit(new[] { 3, 10, 3 })),
                IsDeprecated = true,
                Brand = Brands.BrandRacingComponents,
                DetectionDescriptor = new USBRequest(0x2341, 0x5760, false)
            };
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "FC8C7F71-445D-45D0-BFD8-12792A94ED2E",
                MaximumInstances = 99,
                Name = "Racing Components RCW GT",
                AllowParentDeviceSettingsInheritence = false, 
                ParentDeviceTypeID = "9D4B439E-0A5A-4049-82F8-E6BEC920488C",
                Factory = () =>
                {
                    var ledDevice = new LedModuleDevice(
                        new LedModuleSettings<StandardProtocolManager>("Racing Components RCW GT", 16, -1, -1, driver: new StandardProtocolManager(GetRCWGTMapping()))
                        {
                            VID = 0x2341,
                            PID = 0x5760,
                        }).SetLedSplit(new LedSplit(new[] { 3, 10, 3 }));
                    // The extension is constructed with the LED device, so the device has to exist
                    // first; both are then passed to the composite that the factory returns.
                    var serialExtension = new LedSerialDeviceExtension(ledDevice);

                    return new CompositeDeviceInstance(ledDevice, serialExtension);
                },
                Brand = Brands.BrandRacingComponents,
                DetectionDescriptor = new USBRequest(0x2341, 0x5760, false)
            };
        }

        /// <summary>
        /// Returns a new NeutralLedsMapper on every call, so each factory invocation gets its own
        /// mapper.
        /// </summary>
        private IPhysicalMapper GetRCWGTMapping()
        {
            return new NeutralLedsMapper();
        }
    }
}
