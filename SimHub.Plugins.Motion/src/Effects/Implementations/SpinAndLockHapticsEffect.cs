/*
 * Produces haptic vibration when wheels spin or lock. On key-data frames it computes a slip level
 * from wheel speeds against ground speed, or from the spread of wheel rotation rates when only
 * those exist, and holds it in lastvalue for frames in between. Moving averages of slip ratios,
 * sampled only while off the brake and barely yawing, set a learned threshold below which slip is
 * ignored. The held value sets the amplitude of four signal generators whose output, scaled by a
 * speed-dependent boost, is spread over the platform corners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using MathNet.Numerics;
using Control = System.Windows.Controls.Control;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    [DisplayName("Wheels spin and lock")]
    public class SpinAndLockHapticsEffect : MotionEffectBase<SpinAndLockHapticsEffectSettings>
    {
        /// <summary>
        /// Slip level from the last key-data frame; reused on other frames and zeroed on reset.
        /// </summary>
        private double lastvalue = 0;

        /// <summary>
        /// Four signals, matching the four-entry sensitivity array passed alongside them.
        /// </summary>
        private SignalGenerator[] signalGenerators = new SignalGenerator[]
        {
            new SignalGenerator(),
            new SignalGenerator(),
            new SignalGenerator(),
            new SignalGenerator()
        };

        private Dictionary<int, TimeMovingAverage> gearRatiosAverage = new Dictionary<int, TimeMovingAverage>();
        /// <summary>
        /// Slip ratio samples for the rotation-rate path, limited to 500 samples and 20 000 ms.
        /// </summary>
        private TimeMovingAverage movingAverage = new TimeMovingAverage() { MaxSamples = 500, MaxTimeMs = 20 * 1000 };
        /// <summary>
        /// Front and rear slip ratio samples for the wheel-speed path, with the same limits.
        /// </summary>
        private TimeMovingAverage fontWSMovingAverage = new TimeMovingAverage() { MaxSamples = 500, MaxTimeMs = 20 * 1000 };
        private TimeMovingAverage rearWSMovingAverage = new TimeMovingAverage() { MaxSamples = 500, MaxTimeMs = 20 * 1000 };
        protected override void InitSettings(SpinAndLockHapticsEffectSettings initializedSettings)
        {
        }
        public override string AxisIcon => RessourcesBasePath + "Icons/MotionHaptics.png";
        public override string Name => "Wheels spin and lock";
        public override string Description => "Simulate vibrations when wheels are spinning or locking";
        public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");
        public override MotionCategory MotionCategory => MotionCategory.Haptic;
        public override Control SettingsControl => new SpinAndLockHapticsEffectSettingsUI() { SpinAndLockHapticsEffect = this };

        /// <summary>
        /// E.g. Sensitivity 75 and MaxOutputRange 2.5 give "75% &gt; 2.5".
        /// </summary>
        public override string RangeLabel => $"{Settings.Sensitivity:0}" + "% > " + $"{Settings.MaxOutputRange:0.0}";

        public override void ResetStatesCore()
        {
            // Clearing the averages makes the threshold relearn from scratch after a reset.
            movingAverage.Clear();
            fontWSMovingAverage.Clear();
            rearWSMovingAverage.Clear();
            lastvalue = 0;
            base.ResetStatesCore();
        }
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data,
            SpinAndLockHapticsEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // Slip is only recomputed on key data; other frames reuse the held value.
            if (data.IsKeyData)
            {
                lastvalue = GetEffectValue(data);
            }

            double max = Math.Abs(lastvalue);

            // Maps Sensitivity 0..100 to 2..0: 0 gives 2, 50 gives 1, 100 gives 0.
            double sensitivity = 2 - ((settings.Sensitivity / 100) * 2);

            // Every generator gets the same grain, the absolute held slip as amplitude and the
            // mapped sensitivity.
            var outputCurve = signalGenerators.Select(i => i.GetSignal(settings.SignalGrain, max, sensitivity)).ToArray().ToArray();

            double[] sensibilityCurve = Enumerable.Repeat(lastvalue, 4).ToArray();

            double speedFactor = settings.GetBoost(data.GroundSpeed);

            return geometry.GetHapticsFromCorners(HapticPattern.Mono, outputCurve, 1, settings.MaxOutputRange * speedFactor, true, sensibilityCurve).ToList();
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return (feedbackCapabilities.WheelsRPS || feedbackCapabilities.WheelsSpeed) && feedbackCapabilities.GroundSpeed;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return !(geometry is GenericGeometryNull);
        }

        private double GetEffectValue(IMotionInputData calibratedFeedback)
        {
            FeedbackCapabilities feedbackCapabilities = FeedbackCapabilities;

            // Wheel speed against ground speed is preferred; rotation rates are used only when
            // that pair is missing, and 0 is returned when neither path applies.
            if (feedbackCapabilities.WheelsSpeed && feedbackCapabilities.GroundSpeed)
            {
                return FromWheelSpeed(calibratedFeedback);
            }
            else if (feedbackCapabilities.WheelsRPS)
            {
                return FromWheelsRPS(calibratedFeedback);
            }

            return 0;
        }

        private double FromWheelSpeed(IMotionInputData calibratedFeedback)
        {
            fontWSMovingAverage.CheckLimits();
            rearWSMovingAverage.CheckLimits();

            double calcValue = 0;

            // Absolute values, so reverse motion counts by magnitude; min and max feed the lock
            // and spin checks at the end.
            double min = calibratedFeedback.WheelsSpeed.Select(i => Math.Abs(i)).Min();
            double max = calibratedFeedback.WheelsSpeed.Select(i => Math.Abs(i)).Max();

            // Above 2 the ratios avoid dividing by a near-zero ground speed; below it only the
            // lock and spin checks apply.
            if (calibratedFeedback.GroundSpeed > 2)
            {
                // The first two entries are averaged as front, the next two as rear.
                double avgFront = calibratedFeedback.WheelsSpeed.Take(2).Average();
                double avgRear = calibratedFeedback.WheelsSpeed.Skip(2).Take(2).Average();


                // Fractional difference from ground speed, e.g. ground 20 and front average 18
                // give |(20 - 18) / 20| = 0.1; faster and slower wheels both count.
                double speedDiffFrontRatio = Math.Abs(((calibratedFeedback.GroundSpeed - Math.Abs(avgFront)) / (Math.Abs(calibratedFeedback.GroundSpeed))));
                double speedDiffRearRatio = Math.Abs(((calibratedFeedback.GroundSpeed - Math.Abs(avgRear)) / (Math.Abs(calibratedFeedback.GroundSpeed))));

                // Baseline samples are taken only with brake at most 0.1, yaw change under 1 and a
                // ratio under 0.5, so clear slip does not raise the threshold.
                if (calibratedFeedback.Brake <= 0.1 && calibratedFeedback.OrientationYawChangePerSecond < 1)
                {
                    if (speedDiffFrontRatio < 0.5)
                    {
                        fontWSMovingAverage.Enqueue(speedDiffFrontRatio);
                    }
                    if (speedDiffRearRatio < 0.5)
                    {
                        rearWSMovingAverage.Enqueue(speedDiffRearRatio);
                    }
                }


                // With more than 10 samples the threshold is the average plus 10 percent rounded
                // to 2 places, never below 0.05; e.g. an average of 0.08 gives 0.088, rounded to
                // 0.09.
                double minFront = Math.Max(0.05, fontWSMovingAverage.Count > 10 ? Precision.Round(fontWSMovingAverage.CurrentAverage * 1.1, 2) : 0);
                double minRear = Math.Max(0.05, rearWSMovingAverage.Count > 10 ? Precision.Round(rearWSMovingAverage.CurrentAverage * 1.1, 2) : 0);

                // Only the ratio above the threshold counts; it is passed to Offset with a span of
                // 1 minus the threshold and clamping off.
                double calcCalcFront = 0d.Offset(1 - minFront, Math.Max(speedDiffFrontRatio - minFront, 0), clamp: false);
                double calcCalcRear = 0d.Offset(1 - minRear, Math.Max(speedDiffRearRatio - minRear, 0), clamp: false);

                // The larger of the front and rear values sets the result.
                calcValue = Math.Max(calcCalcFront, calcCalcRear);

            }

            // A wheel below 1 is taken as locking; the Offset over ground speed 1 to 5, clamped,
            // can only raise the value.
            if (min < 1)
            {
                calcValue = Math.Max(calcValue, MathExtensions.Offset(1, 5, calibratedFeedback.GroundSpeed, true));
            }

            // A near-stationary car with a wheel above 40 counts as spinning in place, scaled over
            // wheel speed 5 to 80.
            if (calibratedFeedback.GroundSpeed < 5 && max > 40)
            {
                calcValue = Math.Max(calcValue, MathExtensions.Offset(5, 80, max, true));
            }

            return calcValue;
        }
        /// <summary>
        /// Uses wheel rotation rates: slip is the spread between fastest and slowest wheel relative
        /// to the fastest.
        /// </summary>
        private double FromWheelsRPS(IMotionInputData calibratedFeedback)
        {
            double min = calibratedFeedback.WheelsRPS.Select(i => Math.Abs(i)).Min();
            double max = calibratedFeedback.WheelsRPS.Select(i => Math.Abs(i)).Max();

            double diff = max - min;

            double calcValue = 0;

            // collect smoothing data
            movingAverage.CheckLimits();

            // Baseline sampling happens whenever the fastest wheel exceeds 1, even when the spread
            // is small.
            if (max > 1)
            {
                var calcValueForMovingAverage = (diff) / max;
                if (!double.IsNaN(calcValueForMovingAverage) && calcValueForMovingAverage < 0.5
                                                             && calibratedFeedback.Brake <= 0.1
                                                             && calibratedFeedback.OrientationYawChangePerSecond < 1)
                {
                    movingAverage.Enqueue(calcValueForMovingAverage);
                }
            }

            // Slip output needs a spread over 2; e.g. max 20 and min 15 give 5 / 20 = 0.25.
            if (max > 1 && max - min > 2)
            {
                var calcValueForMovingAverage = (diff) / max;
                if (!double.IsNaN(calcValueForMovingAverage) && calcValueForMovingAverage < 0.5 && calcValueForMovingAverage > 0.001
                                                             && calibratedFeedback.Brake <= 0.1
                                                             && calibratedFeedback.OrientationYawChangePerSecond < 1)
                {
                    movingAverage.Enqueue(calcValueForMovingAverage);
                }

                double minCalc = 0.05; // smallest wheel spin value effect
                if (movingAverage.Count > 10)
                {
                    // Learned threshold is the average plus 10 percent, rounded to 2 places; here
                    // it replaces the 0.05 default once more than 10 samples exist.
                    minCalc = Precision.Round(movingAverage.CurrentAverage * 1.1, 2);
                }

                calcValue = 0d.Offset(1 - minCalc, Math.Max(calcValueForMovingAverage - minCalc, 0), clamp: false);
            }

            // Slowest wheel under 0.1 counts as locking, scaled by ground speed 1 to 5.
            if (min < 0.1)
            {
                calcValue = Math.Max(calcValue, MathExtensions.Offset(1, 5, calibratedFeedback.GroundSpeed, true));
            }

            // Below ground speed 5, a wheel above 5 counts as spinning, scaled over 5 to 10.
            if (calibratedFeedback.GroundSpeed < 5 && max > 5)
            {
                calcValue = Math.Max(calcValue, MathExtensions.Offset(5, 10, max, true));
            }

            return calcValue;
        }
    }
}
