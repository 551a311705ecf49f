using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltDual
{
    /// <summary>
    /// The dual belt tensioner of the PT actuators' force belts. Standalone belts have their own
    /// controller; otherwise the platform's PT actuators controller drives them as its outputs 7
    /// and 8 (left and right belt).
    /// </summary>
    public class PTABeltDualAxis : BeltDualAxis
    {
        [JsonProperty]
        public bool Standalone { get; set; }

        public override string Name => "Dual belt tensioner (PT actuators force belts)";
    }
}
