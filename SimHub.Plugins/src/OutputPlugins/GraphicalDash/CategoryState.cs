/*
 * Holds a category's expand state for change-notifying UI binding; only Expanded is serialized,
 * defaulting to true.
 */
using PropertyChanged;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    [AddINotifyPropertyChangedInterface]
    public class CategoryState
    {

        public bool Expanded { get; set; } = true;

        [JsonIgnore]
        public string CategoryName { get; set; }

    }
}
