/*
 * A node that holds settings. It can remove or duplicate an entry, read scope values and the scope
 * key, list its properties (scoped by default), and reach its parent, which JSON skips.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public interface ISettingContainer
    {
        void Remove(ISettingEntry settingEntryBase);

        void Duplicate(ISettingEntry settingEntryBase);
        object GetScopeValue(string name);
        string GetScopeKey();
        IEnumerable<KeyValuePair<string, object>> GetProperties(bool scoped = true);

        bool IsScope { get; }
        [JsonIgnore]
        ISettingContainer Parent { get; }
    }

}
