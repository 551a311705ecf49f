/*
 * A boolean setting entry displayed as a checkbox; it starts labelled "Checkbox" and always
 * reports itself as shown.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class BoolEntry : PropertyEntryBase<bool>
    {
        public BoolEntry()
        {
            Label = "Checkbox";
        }

        [JsonIgnore]
        public override string TypeTitle => "CheckBox";
        [JsonIgnore]
        public override bool Shown => true;
    }
}
