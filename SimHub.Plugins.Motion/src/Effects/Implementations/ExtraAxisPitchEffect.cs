/*
 * Runs the standard pitch effect on the dedicated pitch axis, ExtraPitchDegrees, with its own
 * labels, icon and category. Settings initialisation only declares that this axis is measured in
 * degrees.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class ExtraAxisPitchEffect : PitchEffect
    {
        public override string Name => "Pitch";
        public override string AxisNamePrefix => "Pitch Axis";
        public override string AxisIcon => @"/SimHub.Plugins.Motion;component/Ressources/Icons/MotionPitch.png";

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisPitch;

        /// <summary>
        /// The base InitSettings is not called here, so marking the extra pitch axis as degrees is
        /// the only initialisation this effect applies.
        /// </summary>
        protected override void InitSettings(PitchSettings initializedSettings)
        {
            (initializedSettings).SetMotionUnits(MotionAxis.ExtraPitchDegrees, UnitKind.Degrees);
        }

        protected override MotionAxis GetPitchAxis() => MotionAxis.ExtraPitchDegrees;
    }
}
