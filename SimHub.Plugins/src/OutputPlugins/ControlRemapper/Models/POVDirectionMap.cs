// Written for the control remapper: one direction of a hat switch as a button; no file
// declared it. Built from ControllerState.IsPovPressed, ControllerMapping and the mapper assistant.
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public class POVDirectionMap : ButtonInputMap
    {
        public int PovId { get; set; }

        public POVDirection POVDirection { get; set; }

        /// <summary>
        /// Shown 1-based, e.g. "POV1 Up".
        /// </summary>
        [JsonIgnore]
        public override string InputName => (FNCombo != FNKey.None ? $"FN{(int)FNCombo}+" : string.Empty) + $"POV{PovId + 1} {POVDirection}";
    }
}
