/*
 * Sends the game's sway acceleration to a dedicated extra sway axis. Each frame the raw value
 * passes through the inherited washout and then the dynamic range compression helper, which works
 * on the washed-out value and may adjust the bounds before one component is emitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class ExtraAxisSwayEffect : Sway6DofsEffect
    {
        /// <summary>
        /// Returns no sync parent type for this effect.
        /// </summary>
        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        protected override void InitSettings(Sway6DofsEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.ExtraSwayMm, UnitKind.MetersPerSecondsSquared);
        }

        public override string AxisIcon => RessourcesBasePath + "Icons/MotionSway.png";

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data,
            Sway6DofsEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            double sway = data.AccelerationSway;
            var bounds = settings.GetBounds(axisCapabilities);
            sway = washout.Process(settings, sway, bounds);
            bounds = DynamicRangeCompressionHelper.Compute(settings, sway, data.TimeData, bounds);

            // The raw acceleration is passed as the input value and the processed one as the
            // output, with the compressed bounds.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.ExtraSwayMm, (double)data.AccelerationSway, sway,
                bounds);
        }

        public override string Name => "Sway";
        public override string AxisNamePrefix => "Sway Axis";

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisSway;

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // Available only when the geometry exposes the extra sway axis; a null geometry or
            // axis list gives false.
            return geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraSwayMm) == true;
        }
    }
}
