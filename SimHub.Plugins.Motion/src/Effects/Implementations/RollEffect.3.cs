/*
 * Maps the game's roll angle to a roll motion component, and SecondaryRollEffect sends it to the
 * secondary platform. Before washout, optional throttle/brake coupling can force the input range
 * to the output range or scale the angle by pedal position. Positive roll is paired with the
 * throttle and negative roll with the brake. Dynamic range compression then adjusts the bounds.
 * With track profiler adjustment on, a transitioned factor widens the bounds from the track's
 * recorded roll extremes, and UpdateUIDataInternal publishes those extremes to change-notifying
 * properties.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System;
using SimHub.Plugins.Motion.Geometry;
using System.Collections.Generic;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Transitions;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.OutputDelay;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    /// <summary>
    /// Roll for the secondary platform: it syncs with RollEffect, takes its defaults from
    /// RollEffect, and changes only the target.
    /// </summary>
    public class SecondaryRollEffect : RollEffect
    {
        public override Type GetSyncParentEffectType() => typeof(RollEffect);

        public override Type LoadDefaultsFromType() => typeof(RollEffect);

        public override MotionTarget MotionTarget => MotionTarget.Secondary;
    }

    public class RollEffect : SimpleRangeEffect<RollSettings>, ITunableEffect, IDynamicRangeCompressionEffect
    {
        private double maxIncomingNegative;
        private double maxIncomingPositive;
        private double gdd;
        private double gde;
        private double gdde;
        private double gdee;
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new();
        /// <summary>
        /// Transition between successive widening factors, keyed on frame time. It is recreated on
        /// reset.
        /// </summary>
        private SimpleDoubleTransition ratioTransition = new SimpleDoubleTransition(0.3);
        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            var parent = parentEffect as RollEffect;
            // Takes the parent's track profiler flag and input range.
            var settings = Settings as RollSettings;

            settings.UseTrackProfilerAdjustment = parent.Settings.UseTrackProfilerAdjustment;
            settings.CopyInputRangeFrom(parent.Settings);
        }
        public override Type GetSyncParentEffectType() => null;

        public RollEffect()
        {
        }

        protected override void InitSettings(RollSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.RollDegrees, UnitKind.Degrees);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // Same defaults as pitch: the acceleration filter and compression are on. Flight games
            // get an input of 30 on all ranges, smoothing of 70, and no acceleration filter.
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

        public override string Description => "Roll";

        public override string Icon => SwitchIcon("Roll.png", "FlightRoll.png");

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

        public double MaxIncomingRightUI
        {
            get => gdde;

            private set
            {
                if (gdde == value)
                {
                    return;
                }

                gdde = value;
                NotifyPropertyChanged();
            }
        }

        public double MaxIncomingLeftUI
        {
            get => gdee;

            private set
            {
                if (gdee == value)
                {
                    return;
                }

                gdee = value;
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

        public override string Name => "Roll";

        public override string RangeLabel => Settings.GetRangeLabel();

        public override System.Windows.Controls.Control SettingsControl => new RollEffectHapticsUI()
        {
            SimpleRangeEffect = this
        };

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, RollSettings settings, AxisCapabilities axisCapabilities)
        {
            var bounds = settings.GetBounds(axisCapabilities);
            var configuredBounds = bounds;

            double roll = data.OrientationRollDegrees;

            if (settings.AdvancedThrottleBrakeCoupling.Enabled)
            {
                var throttlePosition = data.ThrottlePosition;
                var brakePosition = data.BrakePosition;

                if (settings.AdvancedThrottleBrakeCoupling.UseForceMaxRange)
                {
                    // When roll points the same way as a pressed pedal (positive with throttle,
                    // negative with brake), both input ranges are set to the output range. A roll
                    // of exactly 0 never matches.
                    if ((roll > 0 && throttlePosition > 0) || (roll < 0 && brakePosition > 0))
                    {
                        bounds.MaxInputRangePositive = bounds.MaxOutputRange;
                        bounds.MaxInputRangeNegative = bounds.MaxOutputRange;
                    }
                }

                if (settings.AdvancedThrottleBrakeCoupling.AffectIntensity)
                {
                    // Scales roll by the pedal for its direction. Positive roll disappears with
                    // the throttle at 0, and negative or zero roll with the brake at 0.
                    if (roll > 0)
                    {
                        roll *= throttlePosition;
                    }
                    else
                    {
                        roll *= brakePosition;
                    }
                }
            }

            // Washout and compression act on the coupled value, so pedal scaling also changes what
            // compression sees.
            roll = washout.Process(settings, roll, bounds);

            bounds = this.DynamicRangeCompressionHelper.Compute(settings, roll, data.TimeData, bounds);
          
            // Unlike pitch, the configured ranges are also multiplied by 1.1, so for positive
            // configured ranges the factor is at least 1.1. Example: configured 10 both ways, with
            // recorded max 5 and min 12, give ranges 11 and 13.2 and a factor of max(1.1, 1.32) =
            // 1.32. After the transition both ranges become 13.2, and each bound keeps the larger
            // of this and the compressed value.
            if (settings.UseTrackProfilerAdjustment && IsSimulation == false && this.ParentProfile.Settings.PowerFeatures.EnableTrackProfiler)
            {
                var incomingMax = Math.Abs(data.MaxIncomingRoll);
                var incomingMin = Math.Abs(data.MinIncomingRoll);

                maxIncomingPositive = incomingMax;
                maxIncomingNegative = incomingMin;

                var positiveRange = Math.Max(configuredBounds.MaxInputRangePositive * 1.1f, incomingMax * 1.1d);
                var negativeRange = Math.Max(configuredBounds.MaxInputRangeNegative * 1.1f, incomingMin * 1.1d);
                var maxfactor = Math.Max(positiveRange / configuredBounds.MaxInputRangePositive, negativeRange / configuredBounds.MaxInputRangeNegative);

                var ratioFactor = this.ratioTransition.GetValue(data.TimeData, maxfactor);

                positiveRange = configuredBounds.MaxInputRangePositive * ratioFactor;
                negativeRange = configuredBounds.MaxInputRangeNegative * ratioFactor;

                bounds.MaxInputRangePositive = Math.Max(bounds.MaxInputRangePositive, (float)positiveRange);
                bounds.MaxInputRangeNegative = Math.Max(bounds.MaxInputRangeNegative, (float)negativeRange);
            }
            else
            {
                // Zeroed so the UI shows no recorded extremes while the adjustment is off.
                maxIncomingPositive = 0d;
                maxIncomingNegative = 0d;
            }

            // Always uses the roll axis and the overload without the direction flag.
            yield return new MotionEffectComponent(
                        MotionTarget, MotionAxis.RollDegrees, data.OrientationRollDegrees, roll, bounds);
        }

        public override void UpdateUIDataInternal()
        {
            // Only the positive and negative extremes are published here.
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
            // Offered only when the game reports roll.
            return feedbackCapabilities.Roll;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // Any geometry except the null geometry can run this effect.
            return geometry is not GenericGeometryNull;
        }
    }
}
