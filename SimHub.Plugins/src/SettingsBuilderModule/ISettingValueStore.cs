using Newtonsoft.Json;

namespace SimHub.Plugins.SettingsBuilderModule
{
    /// <summary>
    /// One stored setting value of any type; SettingValueStoreConverter keeps its type across save
    /// and load.
    /// </summary>
    [JsonConverter(typeof(SettingValueStoreConverter))]
    public interface ISettingValueStore
    {
    }
}
