/*
 * Reuses the roll effect for the extra roll axis, changing only the axis it writes to, its degree
 * units, labels, icon and category.
 */
using System.ComponentModel;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    [DisplayName("Roll")]
    public class ExtraAxisRollEffect : RollEffect
    {
        public override string Name => "Roll";

        public override string AxisNamePrefix => "Roll Axis";

        public override string AxisIcon => RessourcesBasePath + "Icons/MotionRoll.png";

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisRoll;

        protected override void InitSettings(RollEffectSettings initializedSettings)
        {
            // Sets units on the same axis that GetRollAxis returns, so settings and output refer
            // to one axis.
            initializedSettings.SetMotionUnits(MotionAxis.ExtraRollDegrees, UnitKind.Degrees);
        }

        protected override MotionAxis GetRollAxis()
        {
            return MotionAxis.ExtraRollDegrees;
        }
    }
}
