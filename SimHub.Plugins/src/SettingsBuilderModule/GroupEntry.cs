/*
 * Groups child setting entries into a container that can also act as a naming scope. Calls for
 * tree notification, default restore, formula updates and store assignment run on the group first
 * where needed, then go to every child in Settings. When ChildSettingsPrefix is not blank the
 * group becomes a scope. In that case its prefix plus a dot is put before child property keys in
 * GetProperties and removed from names before lookup in GetValue. Every lookup returns the first
 * non-null value a child yields, in collection order.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TaltaZa;
using YamlDotNet.Serialization;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class GroupEntry : SettingEntryBase, ISettingCollection, ISettingContainer
    {
        private string childSettingsPrefix;
        /// <summary>
        /// Set only from inside the assembly; when non-null it is exposed as an extra "RepeatIndex"
        /// entry in unscoped listings and in scoped lookups.
        /// </summary>
        private int? repeatIndex;

        public override void NotifyTreeChanged()
        {
            foreach (var setting in Settings)
            {
                setting.NotifyTreeChanged();
            }
        }

        public string GetScopeKey()
        {
            return GetEffectivePrefix();
        }

        /// <summary>
        /// A null, empty or whitespace-only prefix does not make the group a scope.
        /// </summary>
        [JsonIgnore]
        public override bool IsScope => !string.IsNullOrWhiteSpace(ChildSettingsPrefix);


        public void Remove(ISettingEntry settingEntryBase)
        {
            Settings.Remove(settingEntryBase);
        }

        /// <summary>
        /// Copies the entry and calls RenewId on the copy, which also renews the ids of its
        /// descendants, so the copy shares no id with its source. The copy is inserted directly
        /// after the original. An entry that is not in this group is ignored.
        /// </summary>
        public void Duplicate(ISettingEntry settingEntryBase)
        {
            if (Settings.Contains(settingEntryBase))
            {
                var clone = settingEntryBase.JsonCloneSimple<ISettingEntry>();
                clone.RenewId();
                Settings.Insert(Settings.IndexOf(settingEntryBase) + 1, clone);
            }
        }


        public GroupEntry()
        {
            Label = "Settings group";
            // Settings has no setter, so the collection must exist here; JSON deserialization
            // fills this instance instead of replacing it.
            Settings = new SettingsCollection(this);
        }

        [JsonIgnore]
        public override string TypeTitle => "Group";

        public virtual string ChildSettingsPrefix
        {
            get => childSettingsPrefix;
            set
            {
                // An unchanged value returns early so that no change events are raised; IsScope is
                // raised as well because it is derived from the prefix.
                if (string.Equals(childSettingsPrefix, value))
                {
                    return;
                }

                childSettingsPrefix = value;
                RaisePropertyChanged(nameof(IsScope));
                RaisePropertyChanged(nameof(ChildSettingsPrefix));
            }
        }

        /// <summary>
        /// Example: prefix "Car" gives "Car."; a null or whitespace prefix gives "", which leaves
        /// names unchanged.
        /// </summary>
        private string GetEffectivePrefix()
        {
            if (!string.IsNullOrWhiteSpace(ChildSettingsPrefix))
            {
                return ChildSettingsPrefix + ".";
            }

            return "";
        }

        public override void RestoreDefaultSettings()
        {
            foreach (var setting in Settings)
            {
                setting.RestoreDefaultSettings();
            }
        }

        [JsonIgnore]
        public override bool Shown => true;

        public override void OnSettingsRootChanged()
        {
            // Passes the new root to the child collection each time this group's root changes.
            Settings.SettingsRoot = SettingsRoot;
        }

        /// <summary>
        /// The group's own formulas are evaluated before its children's; each child applies the
        /// exclusion set itself.
        /// </summary>
        public override void Update(SettingsBuilder settingsBuilder, HashSet<ISettingEntry> toExclude)
        {
            base.Update(settingsBuilder, toExclude);
            foreach (var setting in Settings)
            {
                setting.Update(settingsBuilder, toExclude);
            }
        }

        public SettingsCollection Settings { get; }

        [JsonIgnore]
        public virtual int? RepeatIndex
        {
            get => repeatIndex;
            internal set
            {
                if (Equals(repeatIndex, value))
                {
                    return;
                }

                repeatIndex = value;
                RaisePropertyChanged(nameof(RepeatIndex));
            }
        }

        /// <summary>
        /// The store is assigned to the group first and then passed to every child, so the whole
        /// subtree uses the same store.
        /// </summary>
        public override void SetExternalSettingsValuesStore(
            ExternalSettingsValuesStoreSettings externalSettingsValuesStoreSettings)
        {
            base.SetExternalSettingsValuesStore(externalSettingsValuesStoreSettings);
            foreach (var setting in Settings)
            {
                setting.SetExternalSettingsValuesStore(externalSettingsValuesStoreSettings);
            }
        }

        /// <summary>
        /// Example: scoped with prefix "Car" and a child property "Speed" gives "Car.Speed". When
        /// unscoped, the prefix stays "" and RepeatIndex is added if set. Children are always asked
        /// for scoped properties, so prefixes of nested groups still apply.
        /// </summary>
        public override IEnumerable<KeyValuePair<string, object>> GetProperties(bool scoped = true)
        {
            var prefix = "";
            if (scoped)
            {
                prefix = GetEffectivePrefix();
            }
            else
            {
                if (RepeatIndex != null)
                {
                    yield return new KeyValuePair<string, object>(prefix + nameof(RepeatIndex), RepeatIndex.Value);
                }
            }

            foreach (var setting in Settings)
            {
                var scopedProps = setting.GetProperties().ToList();
                foreach (var kvPair in scopedProps)
                {
                    yield return new KeyValuePair<string, object>(prefix + kvPair.Key, kvPair.Value);
                }
            }
        }

        /// <summary>
        /// The name must start with "scopedsettings." in any casing. Example:
        /// "ScopedSettings.RepeatIndex" returns the index when one is set, and any other remainder
        /// is looked up in the children.
        /// </summary>
        public object GetScopeValue(string name)
        {
            if (!name.ToLower().StartsWith("scopedsettings."))
            {
                return null;
            }

            name = name.Substring("scopedsettings.".Length);
            if (RepeatIndex != null && name.Equals(nameof(RepeatIndex), System.StringComparison.InvariantCultureIgnoreCase))
            {
                return RepeatIndex.Value;
            }

            foreach (var setting in Settings)
            {
                var val = setting.GetValue(name);
                if (val != null)
                {
                    return val;
                }
            }

            return null;
        }

        /// <summary>
        /// Example: with prefix "Car.", the name "car.Speed" becomes "Speed" before the children
        /// are searched. Names without the prefix are passed on unchanged. A child whose value is
        /// null cannot be told apart from a missing one.
        /// </summary>
        public override object GetValue(string name)
        {
            var prefix = GetEffectivePrefix();
            if (!string.IsNullOrWhiteSpace(prefix) &&
                name.StartsWith(prefix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                name = name.Substring(prefix.Length);
            }

            

            foreach (var setting in Settings)
            {
                var val = setting.GetValue(name);
                if (val != null)
                {
                    return val;
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing; children are not visited from here.
        /// </summary>
        public override void CopyValueFrom(SettingsBuilder settingsBuilder)
        {
        }
    }
}
