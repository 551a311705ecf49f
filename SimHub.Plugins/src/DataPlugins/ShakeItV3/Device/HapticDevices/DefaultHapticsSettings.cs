/*
 * Keeps one pedal settings object per channel index in a thread-safe dictionary. It creates a
 * default one the first time an index is asked for, and links it back to this settings object.
 */
using System.Collections.Concurrent;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    public class DefaultHapticsSettings<TPedalsSettings> : HapticSettingsBase where TPedalsSettings : PedalSettings, new()
    {
        public ConcurrentDictionary<int, TPedalsSettings> PedalSettings { get; } = new ConcurrentDictionary<int, TPedalsSettings>();

        public override PedalSettings GetPedalsSettings(int index)
        {
            var items = PedalSettings.GetOrAdd(index, (k) => new TPedalsSettings());
            // Owner is set again on every call, not only on creation. This also relinks entries
            // that were filled in without this object as owner.
            items.Owner = this;
            return items;
        }
    }
}
