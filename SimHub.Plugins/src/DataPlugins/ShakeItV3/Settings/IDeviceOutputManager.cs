using System.Collections.Generic;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    /// <summary>
    /// An output manager driving a device: it can be stopped while its device plugin is disabled,
    /// reports the device connection and gives the device's settings screens.
    /// </summary>
    public interface IDeviceOutputManager : IOutputManager
    {
        bool IsConnected { get; }

        void Stop();

        IEnumerable<DeviceSettingControl> GetSettingsControls();
    }
}
