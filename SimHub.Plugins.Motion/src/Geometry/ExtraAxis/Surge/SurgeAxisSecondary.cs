/*
 * Reuses the whole surge pipeline, including rate limiting and premix bounding, for a second surge
 * actuator. It overrides only the actuator role, the input axis and the compensation fields, and
 * each instance keeps its own last position.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge
{
    using Contracts;
    using Core;
    using global::SimHub.Plugins.Motion.Models;
    using Outputs.ActuatorOrdering;
    using System.Windows.Controls;

    public class SurgeAxisSecondary : SurgeAxis
    {
        public override string Name => "Secondary Surge";

        protected override ActuatorRole GetSurgeActuator() => ActuatorRole.SurgeAxisSecondary;

        protected override MotionAxis GetSurgeAxis() => MotionAxis.ExtraSurgeSecondaryMm;

        /// <summary>
        /// Same top/floor choice as the base class, but it writes the secondary compensation fields
        /// so the two surge actuators do not overwrite each other.
        /// </summary>
        protected override void FillMotionCompensation(GeometryResult res, double axisVal)
        {
            if (Settings.SurgeIsRotatingWithPlatform)
                res.MotionCompensationTopSurgeSecondaryAxis = axisVal;
            else
                res.MotionCompensationFloorSurgeSecondaryAxis = axisVal;
        }

    }
}
