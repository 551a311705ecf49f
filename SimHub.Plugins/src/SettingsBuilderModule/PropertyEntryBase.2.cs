/*
 * Adds a named, typed value to a setting entry. The entry exports one property under PropertyName
 * and answers case-insensitive lookups for it. On each real change of the value it calls the
 * parent builder's DataUpdate, passing a set that holds only itself.
 */
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public abstract class PropertyEntryBase<T> : SettingEntryBase
    {
        private string _propertyName = "";

        public string PropertyName
        {
            get => _propertyName;
            set
            {
                if (string.Equals(_propertyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _propertyName = value;
                OnPropertyChanged();
            }
        }

        public override IEnumerable<KeyValuePair<string, object>> GetProperties()
        {
            if (!string.IsNullOrEmpty(PropertyName))
                yield return new(PropertyName, CurrentValue);
        }

        public override object GetValue(string name)
        {
            if (name.Equals(PropertyName, StringComparison.InvariantCultureIgnoreCase))
                return CurrentValue;

            return null;
        }

        private T _currentValue;

        public void OnCurrentValueChanged()
        {
            Parent?.DataUpdate(new HashSet<ISettingEntry>() { this });
        }

        public T CurrentValue
        {
            get => _currentValue;
            set
            {
                // object.Equals handles nulls and boxed values, so assigning the same value again
                // raises neither the parent update nor PropertyChanged.
                if (Equals(_currentValue, value))
                {
                    return;
                }

                _currentValue = value;
                OnCurrentValueChanged();
                OnPropertyChanged();
            }
        }

        public override void CopyValueFrom(ISettingEntry sourceValue)
        {
            // Copies only between entries of the same runtime class, e.g. TextEntry to TextEntry.
            // The copy goes through the setter, so it notifies like an edit.
            if (sourceValue != null && sourceValue.GetType() == this.GetType())
            {
                var other = (sourceValue as PropertyEntryBase<T>);
                this.CurrentValue = other.CurrentValue;
            }
        }
    }
}
