/*
 * Supplies extension types for a device; this one yields none, so no extension comes from it.
 */
using System;
using System.Collections.Generic;
using SimHub.Plugins.Devices.DeviceExtensions;

namespace SimHub.Plugins.Devices.DevicesExtensionsDummy;

public class DummyExtensionFilter : IDeviceExtensionFilter
{
    public IEnumerable<Type> GetExtensionsTypes(DeviceInstance device)
    {
        yield break;
    }
}
