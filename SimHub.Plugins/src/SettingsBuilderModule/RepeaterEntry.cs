/*
 * A setting container that repeats a template group of settings a chosen number of times. The
 * template lives in MasterRepeaterGroupEntry. UpdateRepetitions rebuilds Groups from scratch
 * whenever the template's settings, the property name, the repetition count, the template itself
 * or the settings root changes. Each copy gets its own JSON clone of every template setting and a
 * prefix built from PropertyName and its index, which keeps the copies' property names apart.
 * Updates, property listing, value lookup, external-store wiring and default restoring are
 * forwarded to the generated groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using TaltaZa;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class RepeaterEntry : SettingEntryBase, ISettingContainer
    {
        [JsonIgnore]
        public override bool IsScope => false;

        public override void NotifyTreeChanged()
        {
            // The template is notified first, then each generated group.
            MasterRepeaterGroupEntry.NotifyTreeChanged();
            foreach (var groupEntry in Groups)
            {
                groupEntry.NotifyTreeChanged();
            }
        }

        /// <summary>
        /// Starts with a GUID-based name so that new repeaters do not share copy prefixes.
        /// </summary>
        private string _propertyName = "Repeater" + Guid.NewGuid().ToString("N");

        public string PropertyName
        {
            get => _propertyName;
            set
            {
                if (string.Equals(_propertyName, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _propertyName = value;
                // Rebuilds the groups because every copy's prefix is derived from PropertyName.
                UpdateRepetitions();
                OnPropertyChanged(new PropertyChangedEventArgs("PropertyName"));
            }
        }

        private MasterRepeaterGroupEntry _masterRepeaterGroupEntry = new MasterRepeaterGroupEntry();
        
        [JsonIgnore]
        public override bool HasLabel => true;

        public RepeaterEntry()
        {
            // Subscribes to the initial template's settings collection, so adding or removing a
            // template setting rebuilds the copies. Setting Parent ties the template to this
            // repeater.
            MasterRepeaterGroupEntry.Settings.CollectionChanged += Settings_CollectionChanged;
            MasterRepeaterGroupEntry.Parent = this;
        }

        public override void OnSettingsRootChanged()
        {
            MasterRepeaterGroupEntry.SettingsRoot = SettingsRoot;
            // Rebuilds the groups, which already receive the new root, and then sets the root
            // again on each of them.
            UpdateRepetitions();
            foreach (var group in Groups)
            {
                group.SettingsRoot = SettingsRoot;
            }
        }
        
        /// <summary>
        /// Remove and Duplicate act on the template, not on the generated copies.
        /// </summary>
        public void Remove(ISettingEntry settingEntryBase)
        {
            MasterRepeaterGroupEntry.Remove(settingEntryBase);
        }

        public void Duplicate(ISettingEntry settingEntryBase)
        {
            MasterRepeaterGroupEntry.Duplicate(settingEntryBase);
        }

        /// <summary>
        /// Always returns null, because this entry is not a scope; named values are found through
        /// GetValue on the groups.
        /// </summary>
        public object GetScopeValue(string name)
        {
            return null;
        }

        [JsonProperty]
        public MasterRepeaterGroupEntry MasterRepeaterGroupEntry
        {
            get => _masterRepeaterGroupEntry;
            private set
            {
                if (object.Equals(_masterRepeaterGroupEntry, value))
                {
                    return;
                }

                // Swapping the template moves the CollectionChanged subscription from the old
                // template to the new one and rebuilds the copies. Either side may be null.
                var oldValue = MasterRepeaterGroupEntry;
                _masterRepeaterGroupEntry = value;
                var newValue = MasterRepeaterGroupEntry;
                MasterRepeaterGroupEntryChanged(oldValue, newValue);
                OnPropertyChanged(new PropertyChangedEventArgs("MasterRepeaterGroupEntry"));
            }
        }

        public void MasterRepeaterGroupEntryChanged(MasterRepeaterGroupEntry oldValue, MasterRepeaterGroupEntry newValue)
        {
            if (oldValue != null)
            {
                oldValue.Settings.CollectionChanged -= Settings_CollectionChanged;
            }

            if (newValue != null)
            {
                newValue.Settings.CollectionChanged += Settings_CollectionChanged;
            }

            UpdateRepetitions();
        }


        /// <summary>
        /// Counts below one still produce one copy, because the rebuild loops to
        /// Math.Max(Repetitions, 1).
        /// </summary>
        private int _repetitions = 1;

        public int Repetitions
        {
            get => _repetitions;
            set
            {
                if (_repetitions == value)
                {
                    return;
                }
                _repetitions = value;
                UpdateRepetitions();
                OnPropertyChanged(new PropertyChangedEventArgs("Repetitions"));
            }
        }

        private ObservableCollection<GroupEntry> _groups = new ObservableCollection<GroupEntry>();

        private void Settings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateRepetitions();
        }

        public override void Update(SettingsBuilder settingsBuilder, HashSet<ISettingEntry> toExclude)
        {
            base.Update(settingsBuilder, toExclude);
            foreach (var group in Groups)
            {
                group.Update(settingsBuilder, toExclude);
            }
        }

        /// <summary>
        /// Builds a new collection and assigns it in one step, so the old groups are discarded
        /// rather than edited. Nothing is copied from the previous groups. Prefix example:
        /// PropertyName Speed with Repetitions 3 gives Speed.Repeat00, Speed.Repeat01 and
        /// Speed.Repeat02. PadLeft pads only to at least two digits, so index 10 gives Repeat10 and
        /// index 100 gives Repeat100.
        /// </summary>
        private void UpdateRepetitions()
        {
            var newGroups = new ObservableCollection<GroupEntry>();
            var masterJson = JsonConvert.SerializeObject(MasterRepeaterGroupEntry.Settings);
            for (var i = 0; i < Math.Max(Repetitions, 1); i++)
            {
                // Each copy is given the current root, its prefix and index, this repeater as
                // parent, and the current external store before its settings are added.
                var group = new RepeaterGroupEntry();
                group.SettingsRoot = SettingsRoot;
                group.ChildSettingsPrefix = PropertyName + ".Repeat" + i.ToString().PadLeft(2, '0');
                group.RepeatIndex = i;
                group.Parent = this;
                group.SetExternalSettingsValuesStore(ExternalSettingsValuesStore);
                foreach (var setting in MasterRepeaterGroupEntry.Settings)
                {
                    // Cloning gives every copy its own setting objects, separate from the template
                    // and from each other.
                    group.Settings.Add(setting.JsonCloneSimple());
                }

                newGroups.Add(group);
            }

            // The setter compares by reference, so a fresh collection always raises the Groups
            // change notification.
            Groups = newGroups;
        }

        /// <summary>
        /// Not serialized, because the groups are regenerated from the template.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<GroupEntry> Groups
        {
            get => _groups;
            private set
            {
                if (object.Equals(_groups, value))
                {
                    return;
                }

                _groups = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Groups"));
            }
        }

        /// <summary>
        /// Hands the store to the template and to each current group. Groups created later by a
        /// rebuild receive ExternalSettingsValuesStore in UpdateRepetitions.
        /// </summary>
        public override void SetExternalSettingsValuesStore(ExternalSettingsValuesStoreSettings externalSettingsValuesStoreSettings)
        {
            base.SetExternalSettingsValuesStore(externalSettingsValuesStoreSettings);
            MasterRepeaterGroupEntry.SetExternalSettingsValuesStore(externalSettingsValuesStoreSettings);
            foreach (var group in Groups)
            {
                group.SetExternalSettingsValuesStore(externalSettingsValuesStoreSettings);
            }
        }

        public override string TypeTitle => "Repeater";

        public override bool Shown => true;

        public override void CopyValueFrom(SettingsBuilder settingsBuilder)
        {
        }

        /// <summary>
        /// When scoped is false, the template's own properties come first. Each group's properties
        /// follow, using the default scoping. ToList materialises each batch before it is yielded.
        /// </summary>
        public override IEnumerable<KeyValuePair<string, object>> GetProperties(bool scoped = true)
        {
            if (!scoped)
            {
                foreach (var pair in MasterRepeaterGroupEntry.GetProperties(scoped).ToList())
                {
                    yield return pair;
                }
            }
            foreach (var group in Groups)
            {
                foreach (var pair in group.GetProperties().ToList())
                {
                    yield return pair;
                }
            }
        }

        /// <summary>
        /// Returns the first non-null value across the groups in index order. A group returning
        /// null lets later groups answer.
        /// </summary>
        public override object GetValue(string name)
        {
            foreach (var group in Groups)
            {
                var value = group.GetValue(name);
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the copies first, then resets the template and each new group to their
        /// defaults.
        /// </summary>
        public override void RestoreDefaultSettings()
        {
            UpdateRepetitions();
            MasterRepeaterGroupEntry.RestoreDefaultSettings();
            foreach (var groupEntry in Groups)
            {
                groupEntry.RestoreDefaultSettings();
            }
        }

        public string GetScopeKey() => null;
    }
}
