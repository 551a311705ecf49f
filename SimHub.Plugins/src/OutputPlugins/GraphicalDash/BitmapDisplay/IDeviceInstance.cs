/*
 * A device instance: connection flag, settable instance id, root instance, current device state
 * and settings path.
 */
using System;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    public interface IDeviceInstance
    {
        bool IsConnected { get; }

        Guid InstanceId { get; set; }

        DeviceInstance RootInstance { get; }
        DeviceState GetDeviceState();
        string GetSettingsPath();
    }
}
