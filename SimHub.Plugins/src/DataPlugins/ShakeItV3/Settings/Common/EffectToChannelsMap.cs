using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common
{
    /// <summary>
    /// The channels one effect (or a whole output) is sent to. MapsStore is keyed by 0-based channel
    /// index; Maps lists the device's channels keyed by their 1-based channel number.
    /// </summary>
    public class EffectToChannelsMap
    {
        [JsonIgnore]
        private int channelsCount;

        public ConcurrentDictionary<int, EffectToChannel> MapsStore { get; } = new ConcurrentDictionary<int, EffectToChannel>();

        /// <summary>
        /// Raised when a channel entry is added or one of its values changes.
        /// </summary>
        public event EventHandler MapChanged;

        [JsonIgnore]
        public bool IsEmpty => MapsStore.IsEmpty;

        /// <summary>
        /// Number of channels of the device owning the map; set by the owner when it hands the map
        /// out.
        /// </summary>
        [JsonIgnore]
        public int ChannelsCount
        {
            get => channelsCount;
            set => channelsCount = value;
        }

        /// <summary>
        /// The entry of a 0-based channel, created (enabled, full gain) on first use.
        /// </summary>
        public EffectToChannel GetMap(int channelIndex)
        {
            if (MapsStore.TryGetValue(channelIndex, out var existing))
                return Hook(existing);
            var map = MapsStore.GetOrAdd(channelIndex, i => new EffectToChannel());
            Hook(map);
            OnMapChanged();
            return map;
        }

        private readonly HashSet<EffectToChannel> hooked = new HashSet<EffectToChannel>();

        private EffectToChannel Hook(EffectToChannel map)
        {
            lock (hooked)
            {
                if (hooked.Add(map))
                    map.Changed += (s, e) => OnMapChanged();
            }
            return map;
        }

        [JsonIgnore]
        public IEnumerable<KeyValuePair<int, EffectToChannel>> Maps =>
            Enumerable.Range(0, Math.Max(ChannelsCount, MapsStore.IsEmpty ? 0 : MapsStore.Keys.Max() + 1))
                .Select(i => new KeyValuePair<int, EffectToChannel>(i + 1, GetMap(i)))
                .ToList();

        public void OnMapChanged() => MapChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Sets the given 0-based channels enabled at full gain and disables the others.
        /// </summary>
        public EffectToChannelsMap Route(int channelsCount, params int[] channels)
        {
            ChannelsCount = channelsCount;
            for (int i = 0; i < channelsCount; i++)
                GetMap(i).IsEnabled = channels.Contains(i);
            return this;
        }

        public void CopyFrom(EffectToChannelsMap source)
        {
            foreach (var m in source.MapsStore)
            {
                var target = GetMap(m.Key);
                target.IsEnabled = m.Value.IsEnabled;
                target.Gain = m.Value.Gain;
                target.Frequency = m.Value.Frequency;
                target.OnlyWhenPressed = m.Value.OnlyWhenPressed;
            }
        }
    }
}
