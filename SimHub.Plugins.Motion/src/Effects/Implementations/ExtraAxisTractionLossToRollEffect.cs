using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    /// <summary>
    /// Traction loss variant for the ExtraRollDegrees axis (as ExtraAxisSwayToRollEffect is for sway).
    /// Only available when the geometry supports that axis without conversions.
    /// </summary>
    public class ExtraAxisTractionLossToRollEffect : ExtraAxisTractionLossEffect
    {
        public override MotionAxis OutputAxis => MotionAxis.ExtraRollDegrees;
        public override string Name => "Traction loss to roll";
        public override string AxisNamePrefix => "Roll Axis";
        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisRoll;

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            if (geometry is null) return false;
            return geometry.GetCapabilityNoConversionsAxis(OutputAxis);
        }
    }
}
