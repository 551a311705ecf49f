/*
 * Holds one actuator's computed position, optional boosted position, range and movement unit, plus
 * crank length and a boost flag.
 */
using System.Diagnostics;

namespace SimHub.Plugins.Motion.Geometry
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class ActuatorPosition
    {
        public double Position;
        public double? BoostedPosition;
        public double Range;
        public ActuatorMovementUnit Unit;

        public double CrankLength { get; set; }

        public bool CanBeBoosted { get; set; }

        string DebuggerDisplay => $"Pos : {Position:0.0000}, Range: {Range:0.0}, Unit {Unit}";

        /// <summary>
        /// MemberwiseClone copies every field and property value into a new instance.
        /// </summary>
        internal ActuatorPosition Clone()
        {
            var clone = MemberwiseClone() as ActuatorPosition;
            return clone;
        }
    }
}
