using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    /// <summary>
    /// What the haptic settings of a device ask of the provider that owns them.
    /// </summary>
    public interface IChannelsSettingsProvider
    {
        BlockingMode GetForcedBlockingMode(BlockingMode blockingModeOriginal);

        FrequencyRange HardwareFrequencyRange();

        IEnumerable<string> GetSerialNumbers();
    }
}
