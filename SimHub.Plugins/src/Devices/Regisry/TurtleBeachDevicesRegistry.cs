/*
 * Two descriptors, each limited to one instance, whose factories call parameterless constructors
 * of dedicated device classes, so all device configuration lives in those classes. Both use vendor
 * ID 0x10F5, declare ScreenUSBRequest.NoScreen and set Brand as a string literal rather than a
 * Brands member.
 */
using LanleLio.Mapper;
using SimHub.Plugins.Devices.Registry.Impl.TurtleBeach;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Regisry
{
    public class TurtleBeachDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "AA33634B-2DE0-4BFB-AE5B-6B587B8973D1",
                MaximumInstances = 1,
                Name = "Turtle Beach V1 Race RMD",
                Factory = () => new TurtleBeachV1Device(),
                Brand = "Turtle Beach",
                IsDeprecated = false,
                DetectionDescriptor = new USBRequest(0x10F5, 0x7077, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.NoScreen,
            };
            // Differs from the previous descriptor only in its ID, name, device class and product
            // ID 0x7130.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "F514B4E2-43B5-4DA5-B6F2-D0A9F0055DB2",
                MaximumInstances = 1,
                Name = "Turtle Beach KD3",
                Factory = () => new TurtleBeachKD3Device(),
                Brand = "Turtle Beach",
                IsDeprecated = false,
                DetectionDescriptor = new USBRequest(0x10F5, 0x7130, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.NoScreen,
            };
        }
    }
}
