/*
 * Drives the extra pitch axis with the surge effect's behaviour. It loads its defaults from
 * SurgeEffect and overrides the pitch-axis selector to return MotionAxis.ExtraPitchDegrees. It
 * reports itself available only when there is a geometry that supports that axis without
 * conversions.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    class ExtraAxisSurgeToPitchEffect : SurgeEffect
    {
        public override Type LoadDefaultsFromType() => typeof(SurgeEffect);
        public override string Name => "Surge to pitch";
        public override string AxisNamePrefix => "Pitch Axis";
        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionPitch.png";

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisPitch;

        protected override MotionAxis GetPitchAxis() => MotionAxis.ExtraPitchDegrees;

        /// <summary>
        /// The &amp;&amp; short-circuits, so a null geometry returns false before the capability
        /// query runs. Because the check goes through GetPitchAxis, it tracks whatever axis that
        /// override selects.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) =>
            geometry != null
            && geometry.GetCapabilityNoConversionsAxis(GetPitchAxis());
    }
}
