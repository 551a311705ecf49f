/*
 * Drives a single traction-loss axis from the game's yaw. The reading passes through a
 * ContinuousYawTracker, then washout, then dynamic range compression, and the result is written
 * negated to one axis in degrees. The tracker keeps state between frames and is replaced on reset,
 * so Update must run each frame before ContinuousYawDeg is read.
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
    public class ExtraAxisTractionLossYawEffect
        : SimpleRangeEffect<ExtraAxisFrontRearTractionLossYawEffectSettings>, ITunableEffect, IDynamicRangeCompressionEffect
    {
        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        protected ContinuousYawTracker ContinuousYawTracker = new ContinuousYawTracker();
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");

        protected override void InitSettings(ExtraAxisFrontRearTractionLossYawEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.ExtraTLDegrees, UnitKind.Degrees);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // Applied after the base defaults so the output scaling of 10 is not overwritten by
            // them.
            Settings.ScalingRange.Output = 10;
        }

        public override string AxisIcon => RessourcesBasePath + "Icons/MotionSingleTL.png";
        public override string Name => "Yaw";
        public override string AxisNamePrefix => "Traction Loss Axis";

        public override string Description => "Yaw rotation";

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisTractionLoss;
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, ExtraAxisFrontRearTractionLossYawEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            ContinuousYawTracker.Update(data.OrientationYawDegrees);
            double yaw = ContinuousYawTracker.ContinuousYawDeg;
            var bounds = settings.GetBounds(axisCapabilities);
            // Compression receives the washed-out yaw, so its bounds follow the washout result.
            yaw = washout.Process(settings, yaw, bounds);
            bounds = DynamicRangeCompressionHelper.Compute(settings, yaw, data.TimeData, bounds);

            // The output is negated, so a processed yaw of 2 becomes -2, the same sign as the rear
            // axis of the front/rear variant.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.ExtraTLDegrees, -(double)data.OrientationYawDegrees, -yaw,
                bounds);
        }
        public override void ResetStatesCore()
        {
            // A new tracker drops whatever it kept from earlier frames, so yaw is tracked afresh
            // after a reset.
            ContinuousYawTracker = new ContinuousYawTracker();
            base.ResetStatesCore();
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // A null geometry or a null axis list does not equal true, so the effect stays
            // unavailable.
            return geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraTLDegrees) == true;
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Offered only when the game reports yaw.
            return feedbackCapabilities.Yaw;
        }
    }
}
