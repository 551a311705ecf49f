/*
 * A combobox setting whose CurrentValue holds the key of the chosen option. The matching
 * ComboboxEntryOption is looked up again on each read. That option's key, label and up to three
 * linked values are published as sub-properties named PropertyName plus a suffix. GetProperties
 * lists these sub-properties, and GetValue answers one of them by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class ComboboxEntry : PropertyEntryBase<string>
    {
        [JsonIgnore] public override bool Shown => true;
        
        public ObservableCollection<ComboboxEntryOption> Options { get; } =
            new ObservableCollection<ComboboxEntryOption>();

        public ComboboxEntry()
        {
            Label = "Combobox";
        }

        [JsonIgnore] public override string TypeTitle => "Combobox";

        /// <summary>
        /// Finds the first option whose key equals CurrentValue using ordinal string equality. It
        /// is null when no option matches, so every derived sub-property becomes null instead of
        /// throwing.
        /// </summary>
        private ComboboxEntryOption SelectedOption => Options.FirstOrDefault(i => i.Key == CurrentValue);
        
        public override IEnumerable<KeyValuePair<string, object>> GetProperties(bool scoped = true)
        {
            if (!string.IsNullOrEmpty(PropertyName))
            {
                var option = SelectedOption;
                // A LinkedValue sub-property is published if any option has a non-blank value in
                // that slot, not just the selected option. For example, if only option B has
                // Value2 and option A is chosen, LinkedValue2 is still yielded, with a null value.
                // This keeps the published set stable when the selection changes.
                var hasValue1 = Options.Any(i => !string.IsNullOrWhiteSpace(i.Value1));
                var hasValue2 = Options.Any(i => !string.IsNullOrWhiteSpace(i.Value2));
                var hasValue3 = Options.Any(i => !string.IsNullOrWhiteSpace(i.Value3));
                
                yield return new KeyValuePair<string, object>(PropertyName + ".Key", option?.Key);
                yield return new KeyValuePair<string, object>(PropertyName + ".Label", option?.Label);
                if (hasValue1) yield return new KeyValuePair<string, object>(PropertyName + ".LinkedValue1", option?.Value1);
                if (hasValue2) yield return new KeyValuePair<string, object>(PropertyName + ".LinkedValue2", option?.Value2);
                if (hasValue3) yield return new KeyValuePair<string, object>(PropertyName + ".LinkedValue3", option?.Value3);
            }
        }

        public override object GetValue(string name)
        {
            // Unlike GetProperties, this answers LinkedValue names even when no option fills that
            // slot, returning null in that case. Names are compared ignoring case.
            if (name.Equals(PropertyName + ".Key", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Key;
            if (name.Equals(PropertyName + ".Label", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Label;
            if (name.Equals(PropertyName + ".LinkedValue1", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Value1;
            if (name.Equals(PropertyName + ".LinkedValue2", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Value2;
            if (name.Equals(PropertyName + ".LinkedValue3", StringComparison.InvariantCultureIgnoreCase))
                return SelectedOption?.Value3;

            return null;
        }
    }
}
