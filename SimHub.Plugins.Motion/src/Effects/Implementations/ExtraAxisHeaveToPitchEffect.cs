/*
 * Feeds heave motion to the dedicated pitch axis, ExtraPitchDegrees, and is offered only when the
 * geometry reports that axis without conversions. It keeps the heave processing from its base
 * class and changes the target axis, labels and default settings.
 */
using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class ExtraAxisHeaveToPitchEffect : HeaveEffect
    {
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry? geometry) => geometry?.GetCapabilityNoConversionsAxis(MotionAxis.ExtraPitchDegrees) == true;

        protected override MotionAxis GetHeaveAxis() => MotionAxis.ExtraPitchDegrees;

        public override string Name => "Heave to dedicated pitch";

        public override string AxisNamePrefix => "Pitch Axis";
        public override string AxisIcon => @"/SimHub.Plugins.Motion;component/Ressources/Icons/MotionPitch.png";

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisPitch;

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {            
            // Base defaults for every game family: smoothing 50 and input range 15 scaled to
            // output 10.
            Settings.Smoothing = 50;
            Settings.ScalingRange.Input = 15;
            Settings.ScalingRange.Output = 10;
            
            // F1 Codemasters raises smoothing to 70 and the input range to 20; output stays at 10,
            // so the same motion gives a smaller pitch.
            if(targetGameFamily == GameFamily.F1Codemasters)
            {
                Settings.Smoothing = 70;
                Settings.ScalingRange.Input = 20;
            }
        }
    }
}
