/*
 * A combobox setting stores the Key of the chosen option as its string value and publishes derived
 * properties from the option whose Key matches it. GetProperties and GetValue share one naming
 * scheme: PropertyName.Key, .Label and .LinkedValue1 to .LinkedValue3. Each option raises a change
 * notification per property and leaves blank linked values out of JSON.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
namespace SimHub.Plugins.SettingsBuilderModule
{
    public class ComboboxEntry : PropertyEntryBase<string>
    {
        public ComboboxEntry()
        {
            Label = "Combobox";
        }

        public override bool Shown => true;

        /// <summary>
        /// The options the user picks from; CurrentValue refers to one of them by Key.
        /// </summary>
        public ObservableCollection<ComboboxEntryOption> Options { get; } = new();

        /// <summary>
        /// Ordinal match against the stored value: on duplicate keys the first option wins, and the
        /// result is null when nothing matches, for example after the chosen option was removed.
        /// </summary>
        private ComboboxEntryOption SelectedOption =>
            Options.FirstOrDefault(i => i.Key == CurrentValue);

        public override IEnumerable<KeyValuePair<string, object>> GetProperties()
        {
            // Without a property name the entry publishes nothing.
            if (!string.IsNullOrEmpty(PropertyName))
            {
                var option = SelectedOption;

                // A linked slot is exported when any option fills it, so the exported names don't
                // depend on the selection. With options A (Value1 "x") and B (no values) and B
                // selected, LinkedValue1 is still exported, with B's null Value1.
                var hasValue1 = Options.Any(i => !string.IsNullOrWhiteSpace(i.Value1));
                var hasValue2 = Options.Any(i => !string.IsNullOrWhiteSpace(i.Value2));
                var hasValue3 = Options.Any(i => !string.IsNullOrWhiteSpace(i.Value3));

                // Key and Label are always exported once PropertyName is set, as null when no
                // option matches.
                yield return new($"{PropertyName}.Key", option?.Key);
                yield return new($"{PropertyName}.Label", option?.Label);

                if (hasValue1)
                    yield return new($"{PropertyName}.LinkedValue1", option?.Value1);
                if (hasValue2)
                    yield return new($"{PropertyName}.LinkedValue2", option?.Value2);
                if (hasValue3)
                    yield return new($"{PropertyName}.LinkedValue3", option?.Value3);
            }
        }

        /// <summary>
        /// Matching ignores case, so "speed.key" finds PropertyName "Speed". Any other name returns
        /// null, which GroupEntry treats as not found and moves on to the next child.
        /// </summary>
        public override object GetValue(string name)
        {
            if (name.Equals($"{PropertyName}.Key", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Key;
            if (name.Equals($"{PropertyName}.Label", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Label;
            if (name.Equals($"{PropertyName}.LinkedValue1", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Value1;
            if (name.Equals($"{PropertyName}.LinkedValue2", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Value2;
            if (name.Equals($"{PropertyName}.LinkedValue3", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Value3;

            return null;
        }
    }

    /// <summary>
    /// Editable option row; each setter ignores ordinal-equal values, so PropertyChanged fires only
    /// on real changes.
    /// </summary>
    public class ComboboxEntryOption : INotifyPropertyChanged
    {
        private string _key;
        private string _value1;
        private string _value2;
        private string _value3;
        private string _label;

        public string Key
        {
            get => _key;
            set
            {
                if (string.Equals(_key, value, StringComparison.Ordinal))
                    return;

                _key = value;
                OnPropertyChanged();
            }
        }

        public string Value1
        {
            get => _value1;
            set
            {
                if (string.Equals(_value1, value, StringComparison.Ordinal))
                    return;

                _value1 = value;
                OnPropertyChanged();
            }
        }

        public string Value2
        {
            get => _value2;
            set
            {
                if (string.Equals(_value2, value, StringComparison.Ordinal))
                    return;

                _value2 = value;
                OnPropertyChanged();
            }
        }

        public string Value3
        {
            get => _value3;
            set
            {
                if (string.Equals(_value3, value, StringComparison.Ordinal))
                    return;

                _value3 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Json.NET calls these ShouldSerialize methods, so blank linked values are left out of
        /// saved JSON.
        /// </summary>
        public bool ShouldSerializeValue3() => !string.IsNullOrWhiteSpace(Value3);
        public bool ShouldSerializeValue2() => !string.IsNullOrWhiteSpace(Value2);
        public bool ShouldSerializeValue1() => !string.IsNullOrWhiteSpace(Value1);

        public string Label
        {
            get => _label;
            set
            {
                if (string.Equals(_label, value, StringComparison.Ordinal))
                    return;

                _label = value;
                OnPropertyChanged();
            }
        }

        public ComboboxEntryOption()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
