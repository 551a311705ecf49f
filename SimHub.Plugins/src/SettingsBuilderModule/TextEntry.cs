/*
 * A string setting entry displayed as a textbox; it starts labelled "Text" and always reports
 * itself as shown.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class TextEntry : PropertyEntryBase<string>
    {
        public TextEntry()
        {
            Label = "Text";
        }


        [JsonIgnore]
        public override string TypeTitle => "Textbox";
        [JsonIgnore]
        public override bool Shown => true;
    }
}
