/*
 * A setting entry under a SettingsBuilder: named, with an Id, a Shown flag, and Parent builder and
 * Collection references, both kept out of JSON; Newtonsoft.Json routes it through
 * AbstractConverter. Update takes the builder and a set of entries to exclude; values are read by
 * name, listed as pairs, or copied from another entry.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.SettingsBuilderModule
{
    [JsonConverter(typeof(AbstractConverter<ISettingEntry>))]
    public interface ISettingEntry : IAbstractSerialize
    {
        string Name { get; set; }

        bool Shown { get; }

        Guid Id { get; }

        [JsonIgnore]
        SettingsBuilder Parent { get; set; }

        [JsonIgnore]
        SettingsCollection Collection { get; set; }

        void Update(SettingsBuilder settingsBuilder, HashSet<ISettingEntry> toExclude);

        object GetValue(string name);

        IEnumerable<KeyValuePair<string, object>> GetProperties();

        void CopyValueFrom(ISettingEntry sourceValue);
    }
}
