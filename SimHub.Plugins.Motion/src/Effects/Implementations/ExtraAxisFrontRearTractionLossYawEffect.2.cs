/*
 * Drives a pair of extra traction-loss actuators, front and rear, from the game's yaw orientation.
 * Each call feeds the raw yaw into a ContinuousYawTracker and reads its ContinuousYawDeg. That
 * value goes through the inherited washout using the settings' bounds, and the dynamic range
 * compression helper then recomputes the bounds from the washed value. The processed yaw goes to
 * the front axis as is and to the rear axis negated, so the two ends move in opposite directions.
 * The tracker keeps state between calls and is replaced on reset, and the effect is offered only
 * when the platform exposes both axes and the game reports yaw.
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
    public class ExtraAxisFrontRearTractionLossYawEffect : SimpleRangeEffect<ExtraAxisFrontRearTractionLossYawEffectSettings>, IDynamicRangeCompressionEffect, IEffectLimiter
    {
        public override Type GetSyncParentEffectType()
        {
            return null;
        }
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();
        /// <summary>
        /// Holds yaw history between frames, so it must persist across calls; it is a mutable field
        /// so that ResetStatesCore can swap in a fresh instance.
        /// </summary>
        protected ContinuousYawTracker ContinuousYawTracker = new ContinuousYawTracker();
        public ExtraAxisFrontRearTractionLossYawEffect() : base()
        {

        }
        public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");
        protected override void InitSettings(ExtraAxisFrontRearTractionLossYawEffectSettings initializedSettings)
        {
            // Units are registered against the rear axis only, although components are emitted for
            // both front and rear.
            initializedSettings.SetMotionUnits(MotionAxis.ExtraTLRearMm, UnitKind.Degrees);
        }
        protected override void LoadDefaultSettingsInternal(GameReaderCommon.GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // Runs after the base defaults so that this output of 75 overrides whatever the base
            // loaded.
            Settings.ScalingRange.Output = 75;
        }
        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionDualTL.png";
        public override string Name => "Yaw";
        public override string AxisNamePrefix => "Front/Rear Traction Loss Axis";
        /// <summary>
        /// Description for help text
        /// </summary>
        public override string Description => "Yaw rotation";
        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisTractionLoss;
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, ExtraAxisFrontRearTractionLossYawEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // Update has to run before ContinuousYawDeg is read, or the previous frame's angle
            // would be used.
            ContinuousYawTracker.Update(data.OrientationYawDegrees);
            double yaw = ContinuousYawTracker.ContinuousYawDeg;
            var bounds = settings.GetBounds(axisCapabilities);
            yaw = washout.Process(settings, yaw, bounds);
            // Compression is computed after washout, so it sees the washed value and the bounds
            // the settings produced for the current axis capabilities.
            bounds = DynamicRangeCompressionHelper.Compute(settings, yaw, data.TimeData, bounds);

            // The third argument is the negated raw game yaw, while the fourth is the processed
            // value; with a processed yaw of 3 the front gets 3 and the rear gets -3.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.ExtraTLFrontMm, -data.OrientationYawDegrees, yaw, bounds, true);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.ExtraTLRearMm, -data.OrientationYawDegrees, -yaw, bounds, true);
        }
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // Both axes are required, and a null geometry or null axis list yields false through
            // the null-conditional chain.
            return (geometry?.GetInputMotionAxis(true)?.Any(i => i == MotionAxis.ExtraTLFrontMm) ?? false) &&
                (geometry?.GetInputMotionAxis(true)?.Any(i => i == MotionAxis.ExtraTLRearMm) ?? false);
        }
        public override void ResetStatesCore()
        {
            // Replacing the tracker drops the accumulated yaw before the base clears its own
            // state.
            ContinuousYawTracker = new ContinuousYawTracker();
            base.ResetStatesCore();
        }
        public override bool IsAvailableOnCurrentGame(GameReaderCommon.Feedback.FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Yaw;
        }
    }
}
