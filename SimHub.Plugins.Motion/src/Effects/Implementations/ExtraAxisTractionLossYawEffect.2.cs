/*
 * Single-axis traction-loss effect that turns the game's yaw into a rotation on one extra axis
 * measured in degrees. Yaw is fed to a ContinuousYawTracker, its ContinuousYawDeg is washed out
 * within the settings' bounds, and the bounds are then recomputed by the range compression helper.
 * One negated component is yielded on ExtraTLDegrees. It reuses the front/rear effect's settings
 * type and keeps the same reset and availability pattern, needing only that one axis plus yaw
 * support from the game.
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
    public class ExtraAxisTractionLossYawEffect : SimpleRangeEffect<ExtraAxisFrontRearTractionLossYawEffectSettings>, IDynamicRangeCompressionEffect, IEffectLimiter
    {
        public override Type GetSyncParentEffectType()
        {
            return null;
        }
        /// <summary>
        /// Keeps yaw state between frames; ResetStatesCore replaces it with a new instance.
        /// </summary>
        protected ContinuousYawTracker ContinuousYawTracker = new ContinuousYawTracker();
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();
        public ExtraAxisTractionLossYawEffect() : base()
        {

        }
        public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");
        protected override void InitSettings(ExtraAxisFrontRearTractionLossYawEffectSettings initializedSettings)
        {
            // The unit is attached to ExtraTLDegrees, the same axis the component targets.
            initializedSettings.SetMotionUnits(MotionAxis.ExtraTLDegrees, UnitKind.Degrees);
        }
        protected override void LoadDefaultSettingsInternal(GameReaderCommon.GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // Defaults to an output of 10 instead of the 75 used by the front/rear variant,
            // because this axis works in degrees rather than millimetres.
            Settings.ScalingRange.Output = 10;
        }
        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSingleTL.png";
        public override string Name => "Yaw";
        public override string AxisNamePrefix => "Traction Loss Axis";
        /// <summary>
        /// Description for help text
        /// </summary>
        public override string Description => "Yaw rotation";
        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisTractionLoss;
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, ExtraAxisFrontRearTractionLossYawEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // The tracker must be updated before ContinuousYawDeg is read for this frame.
            ContinuousYawTracker.Update(data.OrientationYawDegrees);
            double value = ContinuousYawTracker.ContinuousYawDeg;
            var bounds = settings.GetBounds(axisCapabilities);
            value = washout.Process(settings, value, bounds);
            // Bounds are recomputed from the washed value, so compression reacts to what will
            // actually be output.
            bounds = DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);

            // Both the raw yaw and the processed value are negated, so a processed yaw of 2 is
            // emitted as -2.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.ExtraTLDegrees, -data.OrientationYawDegrees, -value, bounds, true);
        }
        public override void ResetStatesCore()
        {
            // Discards the accumulated continuous yaw so that the next session starts from the
            // incoming yaw.
            ContinuousYawTracker = new ContinuousYawTracker();
            base.ResetStatesCore();
        }
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry?.GetInputMotionAxis(true)?.Any(i => i == MotionAxis.ExtraTLDegrees) ?? false;
        }

        public override bool IsAvailableOnCurrentGame(GameReaderCommon.Feedback.FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Yaw;
        }
    }
}
