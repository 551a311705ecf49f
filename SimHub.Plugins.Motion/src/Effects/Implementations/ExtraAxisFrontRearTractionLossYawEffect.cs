/*
 * Drives a pair of front and rear traction-loss axes from the game's yaw, moving them in opposite
 * directions. Each frame the yaw reading goes through a ContinuousYawTracker, then the inherited
 * washout, then the dynamic range compression helper, which may change the bounds. Both components
 * share the processed value and bounds; the front takes it as is and the rear negated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class ExtraAxisFrontRearTractionLossYawEffect
        : SimpleRangeEffect<ExtraAxisFrontRearTractionLossYawEffectSettings>, ITunableEffect, IDynamicRangeCompressionEffect
    {
        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        /// <summary>
        /// Keeps state between frames; Update must run before ContinuousYawDeg is read, and
        /// ResetStatesCore swaps in a fresh instance.
        /// </summary>
        protected ContinuousYawTracker ContinuousYawTracker = new ContinuousYawTracker();

        public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");

        protected override void InitSettings(ExtraAxisFrontRearTractionLossYawEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.ExtraTLRearMm, UnitKind.Degrees);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // Set after the base defaults are loaded so the output scaling of 75 is not
            // overwritten by them.
            Settings.ScalingRange.Output = 75;
        }

        public override string AxisIcon => RessourcesBasePath + "Icons/MotionDualTL.png";
        public override string Name => "Yaw";
        public override string AxisNamePrefix => "Front/Rear Traction Loss Axis";

        public override string Description => "Yaw rotation";

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisTractionLoss;

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data,
            ExtraAxisFrontRearTractionLossYawEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            ContinuousYawTracker.Update(data.OrientationYawDegrees);
            double yaw = ContinuousYawTracker.ContinuousYawDeg;
            var bounds = settings.GetBounds(axisCapabilities);
            // Washout runs first, so compression computes its bounds from the washed-out yaw
            // rather than the tracker value.
            yaw = washout.Process(settings, yaw, bounds);
            bounds = DynamicRangeCompressionHelper.Compute(settings, yaw, data.TimeData, bounds);

            // Both components take the negated raw yaw as input; only the output sign differs,
            // e.g. a processed yaw of 4 gives +4 here and -4 on the rear axis.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.ExtraTLFrontMm, -(double)data.OrientationYawDegrees, yaw,
                bounds);

            yield return new MotionEffectComponent(MotionTarget, MotionAxis.ExtraTLRearMm, -(double)data.OrientationYawDegrees, -yaw,
                bounds);
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // Both axes must exist; a null geometry or axis list fails the comparison with true.
            return geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraTLFrontMm) == true &&
                   geometry.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraTLRearMm) == true;
        }

        public override void ResetStatesCore()
        {
            ContinuousYawTracker = new ContinuousYawTracker();
            base.ResetStatesCore();
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Yaw;
        }
    }
}
