/*
 * Turns the game's pitch orientation into a single pitch-axis component per frame.
 * GetMotionComponentsCore takes the bounds from the settings and passes the raw pitch through
 * washout. It then computes dynamic range compression bounds and, when the track profiler
 * adjustment applies, widens the input range from the profiler's incoming pitch extremes,
 * smoothing the widening ratio through ratioTransition. The extremes it sees are kept in plain
 * fields and copied to the notifying UI properties in UpdateUIDataInternal. ResetStatesCore
 * recreates the transition and resets washout.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Full;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Transitions;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class PitchEffect : SimpleRangeEffect<PitchSettings>, IDynamicRangeCompressionEffect
    {
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        /// <summary>
        /// Smooths the track-profiler widening ratio from frame to frame. ResetStatesCore replaces
        /// it through Recreate().
        /// </summary>
        private SimpleDoubleTransition ratioTransition = new SimpleDoubleTransition(0.3);

        /// <summary>
        /// Written on every GetMotionComponentsCore call, as absolute profiler extremes or 0 when
        /// the adjustment is off, and read only by UpdateUIDataInternal. Writing these fields
        /// raises no property-change events.
        /// </summary>
        private double maxIncomingNegative;
        private double maxIncomingPositive;
        private double _MaxIncomingNegativeUI;
        private double _MaxIncomingPositiveUI;

        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // The parent must be a PitchEffect: any other type makes the 'as' cast null and the
            // member access throws. Both the profiler flag and the input range are copied from it.
            Settings.UseTrackProfilerAdjustment = (parentEffect as PitchEffect).Settings.UseTrackProfilerAdjustment;
            Settings.CopyInputRangeFrom((parentEffect as PitchEffect).Settings);
        }
        public override System.Type GetSyncParentEffectType() => null;
        protected override void InitSettings(PitchSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.PitchDegrees, UnitKind.Degrees);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // These defaults apply to every game family. The flight branch below then overrides
            // some of them, including switching the acceleration filter back off.
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 90;
            Settings.EnableDynamicRangeCompression = true;

            if (targetGameFamily == GameFamily.Flight)
            {
                // Flight sets 30 as the input for the shared range and for both separate ranges,
                // so positive and negative pitch start out symmetric.
                Settings.ScalingRange.Input = 30;
                Settings.SeparateScalingRange.Positive.Input = 30;
                Settings.SeparateScalingRange.Negative.Input = 30;
                Settings.Smoothing = 70;
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        public override string Description => "Front/Rear tilt";
        public override string Icon => SwitchIcon("Pitch.png", "FlightPitch.png");
        public double MaxIncomingNegativeUI
        {
            get => _MaxIncomingNegativeUI;
            private set
            {
                // The equality guard keeps a UI refresh with an unchanged value from raising
                // PropertyChanged.
                if (_MaxIncomingNegativeUI == value) { return; }
                _MaxIncomingNegativeUI = value;
                NotifyPropertyChanged();
            }
        }
        public double MaxIncomingPositiveUI
        {
            get => _MaxIncomingPositiveUI;
            private set
            {
                if (_MaxIncomingPositiveUI == value) { return; }
                _MaxIncomingPositiveUI = value;
                NotifyPropertyChanged();
            }
        }

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        public override string Name => "Pitch";
        public override string RangeLabel => this.Settings.GetRangeLabel();

        public override Control SettingsControl => new PitchEffectUI { SimpleRangeEffect = this };

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, PitchSettings settings, AxisCapabilities axisCapabilities)
        {
            var bounds = settings.GetBounds(axisCapabilities);
            // finalBounds starts as the settings bounds and is then replaced by the compression
            // result. The profiler widening below always measures against the uncompressed bounds.
            EffectBounds finalBounds = bounds;

            var value = (double)data.OrientationPitchDegrees;

            // Washout runs before compression, so the compression helper sees the washed-out
            // value, not the raw pitch.
            value = washout.Process(settings, value, bounds);

            finalBounds = DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);

            // Widening needs three things: the per-effect setting, a run that is not a simulation,
            // and the profile-level track profiler feature. Otherwise the recorded extremes are
            // zeroed.
            if (settings.UseTrackProfilerAdjustment && !IsSimulation && ParentProfile.Settings.PowerFeatures.EnableTrackProfiler)
            {
                double ncw = Math.Abs(data.MaxIncomingPitch);
                double nmw = Math.Abs(data.MinIncomingPitch);

                maxIncomingPositive = ncw;
                maxIncomingNegative = nmw;

                // This adds 10% headroom over the profiler extremes. Example with both ranges at
                // 10, MaxIncomingPitch 12 and MinIncomingPitch -5: ncw is 12 and nmw is 5, so the
                // desired positive range is max(10, 13.2) = 13.2 and the desired negative range is
                // max(10, 5.5) = 10.
                double desiredMaxPositiveAngle = Math.Max(bounds.MaxInputRangePositive, ncw * 1.1);
                double desiredMaxNegativeAngle = Math.Max(bounds.MaxInputRangeNegative, nmw * 1.1);

                // A single ratio serves both sides. In the example it is max(13.2/10, 10/10) =
                // 1.32. With positive ranges it is never below 1, and dividing by a zero range
                // would give an infinite or NaN ratio.
                double nr = Math.Max(desiredMaxPositiveAngle / bounds.MaxInputRangePositive, desiredMaxNegativeAngle / bounds.MaxInputRangeNegative);

                // The target ratio is eased through the transition instead of applied at once, so
                // the widened range only reaches 13.2 on both sides once the smoothed ratio
                // arrives at 1.32.
                double ratio = ratioTransition.GetValue(data.TimeData, nr);

                desiredMaxPositiveAngle = bounds.MaxInputRangePositive * ratio;
                desiredMaxNegativeAngle = bounds.MaxInputRangeNegative * ratio;

                // Math.Max keeps the wider of the compression bounds and the profiler bounds, so
                // the profiler can only widen the range, never narrow it.
                finalBounds.MaxInputRangePositive = Math.Max(finalBounds.MaxInputRangePositive, desiredMaxPositiveAngle);
                finalBounds.MaxInputRangeNegative = Math.Max(finalBounds.MaxInputRangeNegative, desiredMaxNegativeAngle);
            }
            else
            {
                maxIncomingPositive = 0;
                maxIncomingNegative = 0;
            }

            // The raw pitch is emitted next to the processed value and the final bounds. The axis
            // comes from the virtual selector.
            yield return new MotionEffectComponent(this.MotionTarget, GetPitchAxis(), data.OrientationPitchDegrees, value, finalBounds, true);
        }
        /// <summary>
        /// The same selector decides the emitted axis and the platform availability check, so a
        /// subclass that overrides it changes both together.
        /// </summary>
        protected virtual MotionAxis GetPitchAxis() => MotionAxis.PitchDegrees;

        public override void UpdateUIDataInternal()
        {
            // Values are assigned through the private setters so PropertyChanged fires only when a
            // value differs. The base update runs afterwards.
            MaxIncomingPositiveUI = maxIncomingPositive;
            MaxIncomingNegativeUI = maxIncomingNegative;
            base.UpdateUIDataInternal();
        }
        public override void ResetStatesCore()
        {
            // Both pieces of per-session state are reset: the smoothed ratio and the washout
            // filter.
            ratioTransition = ratioTransition.Recreate();
            washout.Reset();
        }
        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities) => feedbackCapabilities.Pitch;

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) =>
            geometry != null
            && geometry.GetCapabilityNoConversionsAxis(GetPitchAxis());
    }
}
