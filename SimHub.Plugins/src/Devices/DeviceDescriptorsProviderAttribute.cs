using System;

namespace SimHub.Plugins.Devices
{
    /// <summary>
    /// Marks the method of a device registry that yields its device descriptors (IDeviceDescriptorsRegistry.GetDevices).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DeviceDescriptorsProviderAttribute : Attribute
    {
    }
}
