/*
 * Turns the game's roll orientation into a single roll-axis component per frame. The raw roll
 * first goes through a stateful ContinuousAngleTracker, given the clamped frame time, the input
 * range and the profile settings. It then goes through washout, and dynamic range compression
 * produces the bounds that are emitted. Unlike pitch there is no track-profiler widening.
 * ResetStatesCore replaces the tracker, and the virtual GetRollAxis decides both the output axis
 * and availability.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class RollEffect : SimpleRangeEffect<RollEffectSettings>, IDynamicRangeCompressionEffect
    {
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        /// <summary>
        /// Carries angle state across frames, so it is replaced with a fresh instance on reset
        /// rather than being shared.
        /// </summary>
        private ContinuousAngleTracker continuousAngleTracker = new ContinuousAngleTracker();

        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // The parent must be a RollEffect, otherwise the 'as' cast yields null and the access
            // throws. Only the input range is copied.
            Settings.CopyInputRangeFrom((parentEffect as RollEffect).Settings);
        }
        public override System.Type GetSyncParentEffectType() => null;
        protected override void InitSettings(RollEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.RollDegrees, UnitKind.Degrees);
        }

        /// <summary>
        /// Unlike pitch, the flight defaults leave the input range untouched and change only
        /// smoothing and the acceleration filter.
        /// </summary>
        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 90;
            Settings.EnableDynamicRangeCompression = true;

            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.Smoothing = 70;
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        public override string Name => "Roll";
        public override string Description => "Left/Right tilt";

        public override string Icon => SwitchIcon("Roll.png", "FlightRoll.png");

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, RollEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // The tracker receives the clamped frame time in seconds, the raw roll and the
            // configured input range. Its result, not the raw angle, is what goes through washout.
            double value = (double)this.continuousAngleTracker.GetContinuousAngle(data.TimeData.ClampedDtSeconds, data.OrientationRollDegrees, settings.ScalingRange.Input, ParentProfile.ProfileSettings);

            var bounds = settings.GetBounds(axisCapabilities);

            value = washout.Process(settings, value, bounds);

            // The bounds passed on below are the ones after dynamic range compression.
            bounds = DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);

            // The raw game roll is emitted alongside the tracked and washed-out value.
            yield return new MotionEffectComponent(this.MotionTarget, GetRollAxis(), data.OrientationRollDegrees, value, bounds, true);
        }

        protected virtual MotionAxis GetRollAxis() => MotionAxis.RollDegrees;

        public override void ResetStatesCore()
        {
            // Only the tracker is recreated here.
            continuousAngleTracker = new ContinuousAngleTracker();
        }
        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities) => feedbackCapabilities.Roll;
        /// <summary>
        /// The &amp;&amp; short-circuits on a null geometry. The capability check follows whichever
        /// axis GetRollAxis returns.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) =>
            geometry != null
            && geometry.GetCapabilityNoConversionsAxis(GetRollAxis());
    }
}
