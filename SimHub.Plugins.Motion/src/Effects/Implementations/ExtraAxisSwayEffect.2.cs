/*
 * Sends lateral (sway) acceleration to a dedicated extra sway axis, reusing the 6-DOF sway
 * effect's settings type. Each frame the sway acceleration is washed out within the settings'
 * bounds, the bounds are then recomputed by the range compression helper from that washed value,
 * and a single component is yielded on ExtraSwayMm. The effect appears only when the platform
 * geometry lists that axis.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class ExtraAxisSwayEffect : Sway6DofsEffect
    {
        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        public ExtraAxisSwayEffect() : base()
        {
        }

        protected override void InitSettings(Sway6DofsEffectSettings initializedSettings)
        {
            // Registers metres per second squared so the axis range is expressed in acceleration
            // units rather than millimetres.
            initializedSettings.SetMotionUnits(MotionAxis.ExtraSwayMm, UnitKind.MetersPerSecondsSquared);
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSway.png";

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, Sway6DofsEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            double value = data.AccelerationSway;
            var bounds = settings.GetBounds(axisCapabilities);
            // Washout runs first so that range compression works on the already washed value.
            value = washout.Process(settings, value, bounds);
            bounds = DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);

            // Carries the raw acceleration next to the processed value, and the value is not
            // negated, unlike the yaw axes.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.ExtraSwayMm, data.AccelerationSway, value, bounds, true);
        }
        public override string Name => "Sway";
        public override string AxisNamePrefix => "Sway Axis";
        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisSway;
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry?.GetInputMotionAxis(true)?.Any(i => i == MotionAxis.ExtraSwayMm) ?? false;
        }
    }
}
