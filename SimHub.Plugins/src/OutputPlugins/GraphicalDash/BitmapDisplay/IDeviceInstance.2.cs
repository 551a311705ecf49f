/*
 * Identity and status of a device: a settable InstanceId Guid, a connection flag, its DeviceState,
 * a settings path and its root DeviceInstance.
 */
using SimHub.Plugins.Devices;
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    public interface IDeviceInstance
    {
        DeviceState GetDeviceState();
        string GetSettingsPath();
        Guid InstanceId { get; set; }
        bool IsConnected { get; }
        DeviceInstance RootInstance { get; }
    }
}
