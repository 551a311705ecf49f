/*
 * Drives both front and rear traction-loss axes with the same lateral acceleration. Each call
 * builds bounds and runs the sway value through washout with them. It then computes dynamic range
 * compression from the washed-out value and yields identical components, front then rear.
 * Availability requires both axes and the game's sway channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.Helpers;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class ExtraAxisFrontRearTractionLossSwayEffect : SimpleRangeEffect<ExtraAxisFrontRearTractionLossSwayEffectSettings>,
        IDynamicRangeCompressionEffect
    {

        /// <summary>
        /// Passes the game's capabilities on to this effect's SwayHelper.
        /// </summary>
        public override void UpdateCurrentGameOptions(FeedbackCapabilities feedbackCapabilities)
        {
            SwayHelper.UpdateCurrentGameOptions(feedbackCapabilities);
        }

        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionDualTL.png";

        public SwayHelper SwayHelper { get; } = new();
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new();

        /// <summary>
        /// Defaults are smoothing of 70 and a scaling range that pairs an input of 30 with an
        /// output of 75.
        /// </summary>
        public ExtraAxisFrontRearTractionLossSwayEffect()
        {
            Settings.Smoothing = 70;
            Settings.ScalingRange.Output = 75;
            Settings.ScalingRange.Input = 30;
        }

        protected override void InitSettings(ExtraAxisFrontRearTractionLossSwayEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.ExtraTLFrontMm, UnitKind.MetersPerSecondsSquared);
        }

        /// <summary>
        /// As in the traction-loss effect, WreckFest disables the acceleration filter after the
        /// generic defaults enable it; compression stays on for every family.
        /// </summary>
        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.EnableDynamicRangeCompression = true;

            if (targetGameFamily == GameFamily.WreckFest)
            {
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        public override string Name => "Sway";
        public override string AxisNamePrefix => "Front/Rear Traction Loss Axis";
        public override string Description => "Left/Right acceleration";

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisTractionLoss;
        public override string Icon => SwitchIcon("Sway.png", "FlightSway.png");

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(
            IMotionGeometry geometry,
            IMotionInputData data,
            ExtraAxisFrontRearTractionLossSwayEffectSettings settings,
            AxisCapabilities axisCapabilities)
        {
            var value = data.AccelerationSway;

            var bounds = settings.GetBounds(axisCapabilities);
            // Washout runs before compression, so the compression helper sees the processed value
            // rather than the raw sway; the double result is narrowed to float.
            value = (float)washout.Process(settings, value, bounds);

            bounds = DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);

            // The raw acceleration is the first value and the washed-out value the second. Front
            // and rear get the same values and bounds with no sign change, so they move together.
            yield return new MotionEffectComponent(
                MotionTarget,
                MotionAxis.ExtraTLFrontMm,
                data.AccelerationSway,
                value, bounds);
            
            yield return new MotionEffectComponent(
                MotionTarget,
                MotionAxis.ExtraTLRearMm,
                data.AccelerationSway,
                value, bounds);
        }
        /// <summary>
        /// Both axes must be present; null geometry or a missing axis gives false.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry?.GetInputMotionAxis()?.Any(i => 
                       i == MotionAxis.ExtraTLFrontMm) == true  &&geometry?.GetInputMotionAxis()?.Any(i =>
                       i == MotionAxis.ExtraTLRearMm) == true;
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Sway;
        }
    }
}
