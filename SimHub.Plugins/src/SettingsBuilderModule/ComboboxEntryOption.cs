/*
 * A single combobox choice made of a key, a display label and three optional linked strings. The
 * key is what the owning entry stores as its value. Each setter ignores assignments that are equal
 * under ordinal comparison. Otherwise it raises PropertyChanged with the property's name, so bound
 * UI refreshes only on real changes.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class ComboboxEntryOption : INotifyPropertyChanged
    {
        private string _key;
        private string _value1;
        private string _value2;
        private string _value3;
        /// <summary>
        /// Backing field for Label.
        /// </summary>
        private string _legend;

        public string Key
        {
            get => _key;
            set
            {
                if (string.Equals(_key, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _key = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Key"));
            }
        }

        public string Value1
        {
            get => _value1;
            set
            {
                if (string.Equals(_value1, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _value1 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Value1"));
            }
        }

        public string Value2
        {
            get => _value2;
            set
            {
                if (string.Equals(_value2, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _value2 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Value2"));
            }
        }

        public string Value3
        {
            get => _value3;
            set
            {
                if (string.Equals(_value3, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _value3 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Value3"));
            }
        }

        /// <summary>
        /// Json.NET finds the ShouldSerialize methods by naming convention. As a result, a linked
        /// value that is null, empty or whitespace is omitted from the saved JSON, and it reads
        /// back as null.
        /// </summary>
        public bool ShouldSerializeValue3()
        {
            return !string.IsNullOrWhiteSpace(Value3);
        }

        public bool ShouldSerializeValue2()
        {
            return !string.IsNullOrWhiteSpace(Value2);
        }

        public bool ShouldSerializeValue1()
        {
            return !string.IsNullOrWhiteSpace(Value1);
        }

        public string Label
        {
            get => _legend;
            set
            {
                if (string.Equals(_legend, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _legend = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Label"));
            }
        }

        /// <summary>
        /// The field: target puts NonSerialized on the event's backing delegate field, so
        /// subscribers are left out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call makes raising the event with no subscribers do nothing.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
