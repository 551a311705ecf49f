/*
 * Registers one LED device type: GetDevices lazily yields a single descriptor whose factory builds
 * an LED module device driven over HID, with USB detection by the same IDs and no screen.
 */
using LanleLio.Mapper;
// using ProSwitchPanel.PSE;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Registry
{
    /// <summary>
    /// The class has no fields, so each call to GetDevices starts fresh.
    /// </summary>
    internal class StarryDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// The VID and PID given to the LED driver match those in DetectionDescriptor; change them
        /// together.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        { 
            // Because GetDevices is an iterator, this descriptor is built again on every
            // enumeration. Each Factory call creates a new HID LED manager and mapper, so separate
            // instances share no driver object.
            yield return new DeviceDescriptor()
                {
                    DeviceTypeID = "B860EF6E-B59F-4745-8A98-6A5B13B4A41A", Name = "Starry Label Box", MaximumInstances = 99,IsDeprecated = true,
                    Factory = () => new LedModuleDevice(new LedModuleSettings<StandardHIDLedManager>(new LedModuleOptions()
                    {
                        LedCount = 15,
                        LedDriver = new StandardHIDLedManager( 0x2207, 0x16, new PhysicalMapper(new LedRangeMap(0, 15)))
                    })),
                Brand = Brands.BrandStarry,
                DetectionDescriptor = new USBRequest(0x2207, 0x16)
                ,ScreenDetectionDescriptor = ScreenUSBRequest.NoScreen
            };
        }
    }
}
