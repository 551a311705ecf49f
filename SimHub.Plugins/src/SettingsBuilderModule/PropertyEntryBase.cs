/*
 * Base for setting entries that hold one typed value, which can be mirrored into an external
 * per-profile value store. When the store, property name or current profile changes, StoreChanged
 * looks up a wrapper under a key built from the scope path and the property name (or Id). It loads
 * the wrapper's value and subscribes to it. Setting CurrentValue writes into the wrapper, and
 * changes in the wrapper write back into CurrentValue; supressNotification keeps the two
 * directions from echoing. Each real value change also triggers a data update on the settings root
 * and, unless the value is computed, the root's change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public abstract class PropertyEntryBase<T> : SettingEntryBase
    {
        private T currentValue;
        /// <summary>
        /// The store whose profile event is currently subscribed, kept so that it can be
        /// unsubscribed when the store changes.
        /// </summary>
        private ExternalSettingsValuesStoreSettings laststoreValue;

        private ExternalSettingsValuesStoreSettings laststore
        {
            get => laststoreValue;
            set
            {
                if (Equals(laststoreValue, value))
                {
                    return;
                }

                laststoreValue = value;
                RaisePropertyChanged(nameof(laststore));
            }
        }

        public override void NotifyTreeChanged()
        {
            StoreChanged();
        }

        protected override void StoreChanged()
        {
            if (laststore != null)
            {
                // Unsubscribe from the previous store first, so only the current store can trigger
                // reloads.
                laststore.CurrentProfileChanged -=
                    ExternalSettingsValuesStore_CurrentProfileChanged;
            }

            laststore = this.ExternalSettingsValuesStore;

            // Computed values are never bound to the store.
            if (this.ExternalSettingsValuesStore != null && !IsComputedValue)
            {
                if (settingValueStore != null)
                {
                    settingValueStore.PropertyChanged -= SettingValueStore_PropertyChanged;
                }

                settingValueStore = null;

                // Example: under a scope group with prefix "Car" and PropertyName "Speed", the
                // scope tree name is ".Car.", so the key is ".Car.|Speed". With no scope it is
                // "|Speed", and with no PropertyName the Id is used.
                var name = GetScopeTreeName() + "|" + (!string.IsNullOrWhiteSpace(PropertyName) ? PropertyName : Id);

                var settingValueWrapper =
                    this.ExternalSettingsValuesStore?.CurrentProfile?.GetSettingWrapper(name, DefaultValue);

                // Removing the handler before adding it keeps a single subscription when
                // StoreChanged runs again for the same store.
                this.ExternalSettingsValuesStore.CurrentProfileChanged -= ExternalSettingsValuesStore_CurrentProfileChanged;
                this.ExternalSettingsValuesStore.CurrentProfileChanged += ExternalSettingsValuesStore_CurrentProfileChanged;
                if (settingValueWrapper != null)
                {
                    supressNotification = true;
                    // settingValueStore is still null at this point, so loading the stored value
                    // does not write back into the wrapper.
                    CurrentValue = settingValueWrapper.CurrentValue;
                    settingValueWrapper.PropertyChanged += SettingValueStore_PropertyChanged;
                    settingValueStore = settingValueWrapper;
                    supressNotification = false;
                }
            }
        }


        /// <summary>
        /// Goes through the CurrentValue setter, so the store wrapper and the root are updated as
        /// well.
        /// </summary>
        public override void RestoreDefaultSettings()
        {
            CurrentValue = DefaultValue;
        }

        private void ExternalSettingsValuesStore_CurrentProfileChanged(object sender, EventArgs e)
        {
            StoreChanged();
        }

        private bool supressNotification = false;


        /// <summary>
        /// Direction from wrapper to entry; skipped while this entry is itself writing to the
        /// wrapper.
        /// </summary>
        private void SettingValueStore_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!supressNotification && settingValueStore != null)
            {
                CurrentValue = settingValueStore.CurrentValue;
            }
        }

        private SettingValueStore<T> settingValueStore1;
        private string propertyName = "";

        private SettingValueStore<T> settingValueStore
        {
            get => settingValueStore1;
            set
            {
                if (Equals(settingValueStore1, value))
                {
                    return;
                }

                settingValueStore1 = value;
                RaisePropertyChanged(nameof(settingValueStore));
            }
        }

        public string PropertyName
        {
            get => propertyName;
            set
            {
                if (string.Equals(propertyName, value))
                {
                    return;
                }

                propertyName = value;
                StoreChanged();
                RaisePropertyChanged(nameof(PropertyName));
            }
        }

        /// <summary>
        /// An entry without a PropertyName contributes nothing. The scoped flag is ignored here
        /// because enclosing groups add the prefixes.
        /// </summary>
        public override IEnumerable<KeyValuePair<string, object>> GetProperties(bool scoped = true)
        {
            if (!string.IsNullOrEmpty(PropertyName))
            {
                yield return new KeyValuePair<string, object>(PropertyName, CurrentValue);
            }
        }

        /// <summary>
        /// Name matching ignores case; any other name returns null.
        /// </summary>
        public override object GetValue(string name)
        {
            if (name.Equals(PropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                return CurrentValue;
            }
            else
            {
                return null;
            }
        }

        protected virtual bool IsComputedValue => false;

        /// <summary>
        /// Gives the root a set holding only this entry; computed entries do not raise the root's
        /// change event.
        /// </summary>
        public void OnCurrentValueChanged()
        {
            SettingsRoot?.DataUpdate(new HashSet<ISettingEntry>() { this });
            if (!IsComputedValue)
            {
                SettingsRoot?.RaiseOnChanged();
            }
        }


        [YamlDotNet.Serialization.YamlIgnore]
        public virtual T CurrentValue
        {
            get => currentValue;
            set
            {
                // Unchanged values return before any notification; object.Equals also handles null
                // for reference types such as string.
                if (Equals(currentValue, value))
                {
                    return;
                }

                currentValue = value;
                OnCurrentValueChanged();

                RaisePropertyChanged(nameof(CurrentValue));
                // Suppression stops the wrapper's PropertyChanged from feeding the same value back
                // into this setter.
                supressNotification = true;
                if (settingValueStore != null)
                {
                    settingValueStore.CurrentValue = value;
                }

                supressNotification = false;
            }
        }


        private T defaultValue;

        public T DefaultValue
        {
            get => defaultValue;
            set
            {
                if (Equals(defaultValue, value))
                {
                    return;
                }

                defaultValue = value;
                RaisePropertyChanged(nameof(DefaultValue));
            }
        }

        public override void CopyValueFrom(SettingsBuilder settingsBuilder)
        {
            // Finds the entry with the same Id anywhere in the other builder's tree. It copies
            // only when the exact runtime types match, so a TextEntry never copies into a
            // BoolEntry.
            var copyFrom = settingsBuilder.Settings.GetAllChildsRecursive().FirstOrDefault(i => i.Id == Id);
            if (copyFrom != null && copyFrom.GetType() == GetType())
            {
                if (copyFrom is PropertyEntryBase<T> propertyEntryBase)
                {
                    this.CurrentValue = propertyEntryBase.CurrentValue;
                }
            }
        }
    }
}
