/*
 * Registry contract that lists every device descriptor as a DeviceDescriptor.
 */
using System.Collections.Generic;


using System.Runtime.Remoting;

namespace SimHub.Plugins.Devices
{
    public interface IDeviceDescriptorsRegistry
    {
        IEnumerable<DeviceDescriptor> GetDevices();
    }
}
