// Written for the control remapper: an axis used as a button once it passes a threshold;
// no file declared it. Built from ControllerState.IsAxisPressed and the mapper assistant.
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public class AxisToButtonInputMap : ButtonInputMap
    {
        public Axis AxisName { get; set; }

        public Movement Direction { get; set; }

        /// <summary>
        /// Percentage of the travel (in the chosen direction) from which the axis counts as pressed.
        /// </summary>
        public double Threshold { get; set; } = 50;

        /// <summary>
        /// Set by the worker from the axis value.
        /// </summary>
        [JsonIgnore]
        public bool ThresholdReached { get; set; }

        [JsonIgnore]
        public override string InputName => (FNCombo != FNKey.None ? $"FN{(int)FNCombo}+" : string.Empty) + AxisName + (Direction == Movement.CenterToMinimum ? "-" : Direction == Movement.CenterToMax ? "+" : string.Empty);
    }
}
