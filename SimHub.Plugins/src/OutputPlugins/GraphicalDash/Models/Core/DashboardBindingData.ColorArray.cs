using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// What a formula editor is told of a binding whose formula may give an array of colours (rows x columns).
    /// </summary>
    public partial class DashboardBindingData
    {
        [JsonIgnore]
        public bool AllowColorArray { get; set; }

        [JsonIgnore]
        public int? ColorRows { get; set; }

        [JsonIgnore]
        public int? ColorColumns { get; set; }
    }
}
