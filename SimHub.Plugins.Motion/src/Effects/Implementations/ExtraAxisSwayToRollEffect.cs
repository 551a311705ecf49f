/*
 * Reuses the inherited sway effect but sends its roll output to a separate axis with its own name,
 * icon and category, and its availability check asks the geometry about whatever axis GetRollAxis
 * returns.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    /// <summary>
    /// SwayEffect variant for the ExtraRollDegrees axis.
    /// Only available when the geometry supports that axis without conversions.
    /// </summary>
    internal class ExtraAxisSwayToRollEffect : SwayEffect
    {
        /// <summary>
        /// Defaults are loaded from the base SwayEffect type, not from this subclass.
        /// </summary>
        public override Type LoadDefaultsFromType() => typeof(SwayEffect);
        public override string Name => "Sway to roll";
        public override string AxisNamePrefix => "Roll Axis";
        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionRoll.png";
        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisRoll;

        /// <summary>
        /// AvailableOnCurrentPlatform also queries this axis.
        /// </summary>
        protected override MotionAxis GetRollAxis() => MotionAxis.ExtraRollDegrees;

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // With no geometry, the effect reports unavailable instead of throwing.
            if (geometry is null) return false;
            return geometry.GetCapabilityNoConversionsAxis(GetRollAxis());
        }
    }
}
