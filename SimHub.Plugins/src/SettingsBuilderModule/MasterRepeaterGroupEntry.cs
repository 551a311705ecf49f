/*
 * A group fixed at repeat index 0 whose children are always scoped under "Repeat00".
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class MasterRepeaterGroupEntry : GroupEntry
    {
        [JsonIgnore]
        public override int? RepeatIndex => 0;

        [JsonIgnore]
        public override string ChildSettingsPrefix => "Repeat00";
    }
}
