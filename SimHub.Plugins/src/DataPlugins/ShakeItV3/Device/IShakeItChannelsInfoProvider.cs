using System.Collections.Generic;
using GameReaderCommon.Enums;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device
{
    /// <summary>
    /// The device side of a motors output manager: names the device channels, receives the mixed
    /// level and frequency of each channel, and gives the device's settings screens.
    /// </summary>
    public interface IShakeItChannelsInfoProvider
    {
        string DefaultSettingsKey { get; }

        bool IsConnected { get; }

        FrequencyRange HardwareFrequencyRange();

        IEnumerable<DeviceSettingControl> GetSettingsControls();

        void LoadDefaultPlatformSettings(EffectsContainerBase effectsContainerBase, ShakeItProfile shakeItProfile);

        void SetSettings(ShakeItSettings shakeItSettings);

        List<ChannelInformation> GetChannels(MotorsWithFrequencyOutputManagerBase manager);

        ChannelActivation CreateDefaultActivationFor(FFBPlacement placement, MotorsWithFrequencyOutputManagerBase manager);

        /// <summary>
        /// Channel index to value; a channel with no value is absent.
        /// </summary>
        void UpdateOutput(Dictionary<int, ChannelValue> values);

        void Stop();
    }
}
