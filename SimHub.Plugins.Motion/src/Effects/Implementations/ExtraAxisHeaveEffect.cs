/*
 * Runs the standard heave effect on a dedicated heave axis, ExtraHeaveMm, instead of the base
 * heave axis. It is offered only when the geometry reports that axis without conversions, so a
 * null geometry means unavailable. It replaces AfterProcessing with a no-op and loads its defaults
 * from HeaveEffect rather than from its own type.
 */
using System;
using System.Collections.Generic;
using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class ExtraAxisHeaveEffect : HeaveEffect
    {
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry? geometry) => geometry?.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm) == true;

        protected override MotionAxis GetHeaveAxis() => MotionAxis.ExtraHeaveMm;

        public override string Name => "Heave";

        public override void AfterProcessing(IList<MotionEffectComponent> values)
        {

        }


        public override string AxisNamePrefix => "Dedicated heave axis";

        public override Type LoadDefaultsFromType()
        {
            return typeof(HeaveEffect);
        }

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisHeave;
    }
}
