// Written for the control remapper: the older per-hat mapping, read from old settings
// files only (ControllerMapping migrates it into POVDirections); no file declared it.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public class POVMap
    {
        public int PovId { get; set; }

        public POVDirectionMap Up { get; } = new POVDirectionMap { POVDirection = POVDirection.Up };

        public POVDirectionMap Down { get; } = new POVDirectionMap { POVDirection = POVDirection.Down };

        public POVDirectionMap Left { get; } = new POVDirectionMap { POVDirection = POVDirection.Left };

        public POVDirectionMap Right { get; } = new POVDirectionMap { POVDirection = POVDirection.Right };

        [JsonIgnore]
        public IEnumerable<POVDirectionMap> AllDirections => new[] { Up, Down, Left, Right };
    }
}
