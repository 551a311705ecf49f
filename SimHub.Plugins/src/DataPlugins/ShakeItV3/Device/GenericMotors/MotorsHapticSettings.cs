/*
 * Stores one haptic device's settings: a serial number choice and a concurrent map from channel
 * index to PedalSettings. SetChannels stores the channel list and links each channel, by its
 * position, to the PedalSettings at that index. SetProvider attaches the provider that
 * GetSerialNumbers calls. Both setters return the same instance so they can be chained. Channels
 * and the provider are not serialized, so both must be set again after loading before Settings or
 * GetSerialNumbers are used.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.GenericMotors
{
    public class MotorsHapticSettings : AbstractSettingsBase
    {
        [JsonIgnore]
        public GenericMotorsSettingsProvider SimagicMotorsWithFrequencyChannelsSettingsProvider { get; private set; }

        public string SerialNumber { get; set; }
        public bool UseRequestedSerial { get; set; }

        [JsonIgnore]
        public List<ChannelInformation> Channels { get; private set; }

        public ConcurrentDictionary<int, PedalSettings> PedalSettings { get; } = new ConcurrentDictionary<int, PedalSettings>();

        public PedalSettings GetPedalsSettings(int index)
        {
            // GetOrAdd creates a default PedalSettings for an unseen index, so this never returns
            // null. Saved entries are kept even when the device reports fewer channels.
            return PedalSettings.GetOrAdd(index, (k) => new PedalSettings());;
        }

        public IEnumerable<PedalSettings> Settings
        {
            get
            {
                int idx = 0;

                // Yields one entry per channel, at indexes 0 to Count-1. With 2 channels, a saved
                // entry at index 3 is skipped, though it stays stored.
                foreach (var c in Channels)
                {
                    yield return GetPedalsSettings(idx);
                    idx++;
                }
            }
        }

        internal MotorsHapticSettings SetChannels(List<ChannelInformation> channels)
        {
            Channels = channels;

            int idx = 0;
            foreach (var c in channels)
            {
                GetPedalsSettings(idx).ChannelInformation = c;

                idx++;
            }

            return this;
        }
        internal MotorsHapticSettings SetProvider(GenericMotorsSettingsProvider simagicMotorsWithFrequencyChannelsSettingsProvider)
        {
            SimagicMotorsWithFrequencyChannelsSettingsProvider = simagicMotorsWithFrequencyChannelsSettingsProvider;
            return this;
        }

        internal IEnumerable<string> GetSerialNumbers()
        {
            return SimagicMotorsWithFrequencyChannelsSettingsProvider.GetSerialNumbers();
        }
    }
}
