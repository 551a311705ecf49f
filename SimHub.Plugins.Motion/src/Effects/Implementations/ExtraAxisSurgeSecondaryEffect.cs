/*
 * Reuses the surge effect as is, redirecting its output to the secondary surge axis by overriding
 * the axis, category, name prefix and unit setup.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class ExtraAxisSurgeSecondaryEffect : ExtraAxisSurgeEffect
    {
        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisSurgeSecondary;
        
        protected override MotionAxis GetMotionAxis()
        {
            return MotionAxis.ExtraSurgeSecondaryMm;
        }

        public override string AxisNamePrefix => "Secondary Surge Axis";

        /// <summary>
        /// Declares units for the secondary axis as metres per second squared, matching the axis
        /// returned by GetMotionAxis.
        /// </summary>
        protected override void InitSettings(SurgeEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.ExtraSurgeSecondaryMm, UnitKind.MetersPerSecondsSquared);
        }
    }
}
