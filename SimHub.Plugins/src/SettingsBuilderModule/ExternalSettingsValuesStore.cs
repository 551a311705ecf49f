/*
 * A profile that keeps setting values outside the settings tree. The values sit in a concurrent
 * dictionary of typed SettingValueStore wrappers keyed by id. GetSettingWrapper returns the
 * existing wrapper or creates one seeded with the given default.
 */
using System.Collections.Concurrent;

using System.Windows.Controls;
using SimHub.Plugins.ProfilesCommon;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class ExternalSettingsValuesStore : ProfileBase<ExternalSettingsValuesStore, ExternalSettingsValuesStoreSettings>
    {
        [Newtonsoft.Json.JsonIgnore]
        public override Control ProfileContentControl => null;

        public override void CopyProfilePropertiesFrom(ExternalSettingsValuesStore p)
        {
        }
        
        public SettingValueStore<T> GetSettingWrapper<T>(string id, T defaultValue)
        {
            // If the id holds a wrapper of a different T, it is replaced by a new wrapper holding
            // defaultValue. For example, asking for a string wrapper where an int wrapper is
            // stored discards the int value.
            Values.TryGetValue(id, out var value);
            if (value is SettingValueStore<T> valueStore) return valueStore;

            valueStore = new SettingValueStore<T>
            {
                CurrentValue = defaultValue
            };
            Values[id] = valueStore;
            return valueStore;
        }

        public ConcurrentDictionary<string, ISettingValueStore> Values { get; } = new ConcurrentDictionary<string, ISettingValueStore>();
    }
}
