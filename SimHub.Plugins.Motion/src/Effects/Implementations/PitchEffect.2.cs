/*
 * Maps the game's pitch angle to a pitch motion component for the primary platform, and
 * SecondaryPitchEffect reuses it for the secondary platform. Each frame the angle goes through
 * washout, then DynamicRangeCompressionHelper adjusts the bounds. When track profiler adjustment
 * is on, the input ranges are also widened from the track's recorded pitch extremes through a
 * factor passed through a transition. The per-frame extremes are kept in fields, and
 * UpdateUIDataInternal pushes them to change-notifying UI properties.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Transitions;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    /// <summary>
    /// Pitch for the secondary platform: it syncs with PitchEffect, takes its defaults from
    /// PitchEffect, and changes only the target.
    /// </summary>
    public class SecondaryPitchEffect : PitchEffect
    {
        public override Type GetSyncParentEffectType() => typeof(PitchEffect);

        public override Type LoadDefaultsFromType() => typeof(PitchEffect);

        public override MotionTarget MotionTarget => MotionTarget.Secondary;
    }
    public class PitchEffect : SimpleRangeEffect<PitchSettings>, ITunableEffect, IDynamicRangeCompressionEffect
    {
        private double maxIncomingNegative;
        private double maxIncomingPositive;
        private double gdd;
        private double gde;

        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // Takes the parent's track profiler flag and input range.
            var parent = parentEffect as PitchEffect;
            var settings = Settings;

            settings.UseTrackProfilerAdjustment = parent.Settings.UseTrackProfilerAdjustment;
            settings.CopyInputRangeFrom(parent.Settings);
        }
        public override Type GetSyncParentEffectType() => null;

        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new();
        /// <summary>
        /// Transition between successive widening factors, keyed on frame time. It is recreated on
        /// reset.
        /// </summary>
        private SimpleDoubleTransition ratioTransition = new SimpleDoubleTransition(0.3);

        public PitchEffect()
        {
        }

        protected override void InitSettings(PitchSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.PitchDegrees, UnitKind.Degrees);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // The acceleration filter and dynamic range compression are on by default. Flight
            // games get an input of 30 on all ranges, smoothing of 70, and no acceleration filter.
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 90;
            Settings.EnableDynamicRangeCompression = true;

            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.ScalingRange.Input = 30;
                Settings.SeparateScalingRange.Positive.Input = 30;
                Settings.SeparateScalingRange.Negative.Input = 30;
                Settings.Smoothing = 70d;
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        public override string Description => "Front/Rear tilt";

        public override string Icon => SwitchIcon("Pitch.png", "FlightPitch.png");

        public double MaxIncomingNegativeUI
        {
            get => gdd;

            private set
            {
                // Raising the change notification only when the value actually changes avoids UI
                // refreshes when it repeats from frame to frame.
                if (gdd == value)
                {
                    return;
                }

                gdd = value;
                NotifyPropertyChanged();
            }
        }

        public double MaxIncomingPositiveUI
        {
            get => gde;

            private set
            {
                if (gde == value)
                {
                    return;
                }

                gde = value;
                NotifyPropertyChanged();
            }
        }

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        public override string Name => "Pitch";

        public override string RangeLabel => Settings.GetRangeLabel();

        public override System.Windows.Controls.Control SettingsControl => new PitchEffectUI()
        {
            SimpleRangeEffect = this
        };

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, PitchSettings settings, AxisCapabilities axisCapabilities)
        {
            var bounds = settings.GetBounds(axisCapabilities);
            var configuredBounds = bounds;

            double pitch = data.OrientationPitchDegrees;

            pitch = washout.Process(settings, pitch, bounds);

            bounds = this.DynamicRangeCompressionHelper.Compute(settings, pitch, data.TimeData, bounds);

            // Ranges are widened only for live, non-simulated data with the profile's track
            // profiler enabled. Example: configured positive 10 and negative 8, with recorded max
            // 15 and min 4, give ranges 16.5 and 8 and a factor of max(1.65, 1) = 1.65. Once the
            // transition reaches 1.65, both ranges scale by it to 16.5 and 13.2, keeping their
            // ratio. This block never shrinks the bounds, because each one keeps the larger of the
            // two values.
            if (settings.UseTrackProfilerAdjustment && IsSimulation == false && this.ParentProfile.Settings.PowerFeatures.EnableTrackProfiler)
            {
                double incomingMax = Math.Abs(data.MaxIncomingPitch);
                double incomingMin = Math.Abs(data.MinIncomingPitch);

                maxIncomingPositive = incomingMax;
                maxIncomingNegative = incomingMin;

                double positiveRange = Math.Max(configuredBounds.MaxInputRangePositive, incomingMax * 1.1d);
                double negativeRange = Math.Max(configuredBounds.MaxInputRangeNegative, incomingMin * 1.1d);
                double maxfactor = Math.Max(positiveRange / configuredBounds.MaxInputRangePositive, negativeRange / configuredBounds.MaxInputRangeNegative);

                var ratioFactor = this.ratioTransition.GetValue(data.TimeData, maxfactor);

                positiveRange = configuredBounds.MaxInputRangePositive * ratioFactor;
                negativeRange = configuredBounds.MaxInputRangeNegative * ratioFactor;

                bounds.MaxInputRangePositive = Math.Max(bounds.MaxInputRangePositive, positiveRange);
                bounds.MaxInputRangeNegative = Math.Max(bounds.MaxInputRangeNegative, negativeRange);
            }
            else
            {
                // Zeroed so the UI shows no recorded extremes while the adjustment is inactive.
                maxIncomingPositive = 0d;
                maxIncomingNegative = 0d;
            }

            // Emits the raw angle alongside the processed one. The direction is never reversed
            // here.
            yield return new MotionEffectComponent(
                 MotionTarget, GetPitchAxis(), data.OrientationPitchDegrees, pitch, bounds, true, false);
        }

        protected virtual MotionAxis GetPitchAxis() => MotionAxis.PitchDegrees;

        public override void UpdateUIDataInternal()
        {
            // Copies the frame values into the notifying properties, so the UI changes when this
            // is called rather than on every frame.
            MaxIncomingPositiveUI = maxIncomingPositive;
            MaxIncomingNegativeUI = maxIncomingNegative;

            base.UpdateUIDataInternal();
        }

        public override void ResetStatesCore()
        {
            // Recreating the transition and resetting washout drops any state built up before the
            // reset.
            this.ratioTransition = this.ratioTransition.Recreate();
            washout.Reset();
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Pitch;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry is not GenericGeometryNull;
        }
    }
}
