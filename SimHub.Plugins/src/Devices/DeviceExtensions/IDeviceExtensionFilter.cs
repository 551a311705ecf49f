/*
 * For a given device instance, returns the extension types that apply to it.
 */
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.DeviceExtensions
{
    public interface IDeviceExtensionFilter
    {
        IEnumerable<Type> GetExtensionsTypes(DeviceInstance device);
    }
}
