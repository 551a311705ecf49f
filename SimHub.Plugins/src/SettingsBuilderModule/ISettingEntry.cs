/*
 * One setting in a tree under a SettingsBuilder, serialised through AbstractConverter so the
 * concrete type is kept. Each entry has a name, id, type title and visibility flag, and links to
 * its root and parent; JSON skips both links. It also has an external values store, and methods to
 * update, copy values, restore defaults, renew its id and find its current scope.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimHub.Plugins.SettingsBuilderModule
{
    [JsonConverter(typeof(AbstractConverter<ISettingEntry>))]
    public interface ISettingEntry : IAbstractSerialize
    {

        string Name { get; set; }
        string TypeTitle { get; }
        bool Shown { get; }

        string Id { get; }
        void NotifyTreeChanged();

        [JsonIgnore]
        SettingsBuilder SettingsRoot { get; set; }
        [JsonIgnore]
        ISettingContainer Parent { get; set; }

        ExternalSettingsValuesStoreSettings ExternalSettingsValuesStore { get; }
        void SetExternalSettingsValuesStore(ExternalSettingsValuesStoreSettings externalSettingsValuesStoreSettings);

        void Update(SettingsBuilder settingsBuilder, HashSet<ISettingEntry> toExclude);
        object GetValue(string name);
        IEnumerable<KeyValuePair<string, object>> GetProperties(bool scoped = true);

        void CopyValueFrom(SettingsBuilder settingsBuilder);
        void RestoreDefaultSettings();
        void RenewId();

        ISettingContainer GetCurrentScope();
    }


}
