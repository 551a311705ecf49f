/*
 * Produces vibration at all four corners while wheels spin or lock. On key frames a slip factor is
 * computed, either from wheel speeds against ground speed or from the spread of wheel rotation
 * rates, depending on what the game reports; other frames reuse the last factor. The factor's
 * magnitude drives four signal generators, whose signals go with equal intensities to the
 * geometry's corner haptics, and the output range is scaled by a ground-speed boost. Moving
 * averages learn a baseline wheel mismatch during steady driving, meaning little brake and a low
 * yaw rate, so that the normal difference is subtracted before it counts as slip.
 */
using MathNet.Numerics;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class SpinAndLockHapticsEffect : MotionEffectBase<SpinAndLockHapticsEffectSettings>
    {
        /// <summary>
        /// Slip factor from the latest key frame, reused on frames where IsKeyData is false.
        /// </summary>
        private double lastvalue = 0;
        /// <summary>
        /// One generator per corner, created in the constructor.
        /// </summary>
        private SignalGenerator[] signalGenerators = new SignalGenerator[4];
        private Dictionary<int, TimeMovingAverage> gearRatiosAverage = new Dictionary<int, TimeMovingAverage>();
        /// <summary>
        /// Baseline limited to 500 samples or 20000 ms; CheckLimits is called before each use to
        /// trim it.
        /// </summary>
        private TimeMovingAverage movingAverage = new TimeMovingAverage() { MaxSamples = 500, MaxTimeMs = 20000 };
        private TimeMovingAverage fontWSMovingAverage = new TimeMovingAverage() { MaxSamples = 500, MaxTimeMs = 20000 };
        private TimeMovingAverage rearWSMovingAverage = new TimeMovingAverage() { MaxSamples = 500, MaxTimeMs = 20000 };

        public SpinAndLockHapticsEffect()
        {
            for (int i = 0; i < 4; i++)
            {
                signalGenerators[i] = new SignalGenerator();
            }
        }
        protected override void InitSettings(SpinAndLockHapticsEffectSettings initializedSettings)
        {

        }
        public override string AxisIcon => ("/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png");
        public override string Name => "Wheels spin and lock";
        public override string Description => "Simulate vibrations when wheels are spinning or locking";
        public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");
        public override MotionCategory MotionCategory => MotionCategory.Haptic;
        public override Control SettingsControl => new SpinAndLockHapticsEffectSettingsUI() { SpinAndLockHapticsEffect = this };
        public override string RangeLabel => Settings.Sensitivity.ToString("0") + "% > " + Settings.MaxOutputRange.ToString("0.0");
        public override void ResetStatesCore()
        {
            movingAverage.Clear();
            fontWSMovingAverage.Clear();
            rearWSMovingAverage.Clear();
            lastvalue = 0;
            base.ResetStatesCore();
        }
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SpinAndLockHapticsEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            if (data.IsKeyData)
                lastvalue = GetEffectValue(data);

            double max = Math.Abs(lastvalue);

            // Maps a sensitivity of 0–100% onto 2.0–0.0; for example 50% gives 2.0 - 1.0 = 1.0.
            var sensitivity = 2.0 - settings.Sensitivity / 100.0 * 2;
            var signals = signalGenerators.Select(i => i.GetSignal(settings.SignalGrain, max, sensitivity)).ToArray().ToArray();
            // All four corners get the same intensity, so the pattern is mono.
            var intensities = Enumerable.Repeat(lastvalue, 4).ToArray();
            var boost = settings.GetBoost(data.GroundSpeed);
            return geometry.GetHapticsFromCorners(HapticPattern.Mono, signals, 1, settings.MaxOutputRange * boost, true, intensities).ToList();
        }
        public override bool IsAvailableOnCurrentGame(GameReaderCommon.Feedback.FeedbackCapabilities feedbackCapabilities)
        {
            return (feedbackCapabilities.WheelsRPS || feedbackCapabilities.WheelsSpeed) && feedbackCapabilities.GroundSpeed;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry is not GenericGeometryNull;
        }
        private double GetEffectValue(IMotionInputData calibratedFeedback)
        {
            var caps = FeedbackCapabilities;
            // Wheel speeds are preferred when ground speed is also known; wheel RPS is the
            // fallback; with neither available the factor is 0.
            if (caps.WheelsSpeed && caps.GroundSpeed)
            {
                return FromWheelSpeed(calibratedFeedback);
            }

            if (caps.WheelsRPS)
            {
                return FromWheelsRPS(calibratedFeedback);
            }


            return 0;
        }
        private double FromWheelSpeed(IMotionInputData calibratedFeedback)
        {
            fontWSMovingAverage.CheckLimits();
            rearWSMovingAverage.CheckLimits();

            var factor = 0.0;

            // Extremes are taken from absolute values so that reversing wheels still count as
            // spinning.
            var minsWS = calibratedFeedback.WheelsSpeed.Min(i => Math.Abs(i));
            var maxWS = calibratedFeedback.WheelsSpeed.Max(i => Math.Abs(i));

            // Above a ground speed of 2 the relative errors are computed, which keeps the division
            // away from values near zero.
            if (calibratedFeedback.GroundSpeed > 2)
            {
                // The first two wheel speed entries are treated as front and the next two as rear;
                // for example, ground speed 20 with a front average of 22 gives errFont = 2/20 =
                // 0.1.
                var front = calibratedFeedback.WheelsSpeed.Take(2).Average();
                var rear = calibratedFeedback.WheelsSpeed.Skip(2).Take(2).Average();
                var errFont = Math.Abs(calibratedFeedback.GroundSpeed - Math.Abs(front)) / Math.Abs(calibratedFeedback.GroundSpeed);
                var errRear = Math.Abs(calibratedFeedback.GroundSpeed - Math.Abs(rear)) / Math.Abs(calibratedFeedback.GroundSpeed);
                // The baseline is only learned when braking is at most 0.1, the yaw rate is under
                // 1, and the error is below 0.5, so real slip stays out of it.
                if (calibratedFeedback.Brake <= 0.1 && calibratedFeedback.OrientationYawChangePerSecond < 1)
                {
                    if (errFont < 0.5)
                        fontWSMovingAverage.Enqueue(errFont);
                    if (errRear < 0.5)
                        rearWSMovingAverage.Enqueue(errRear);
                }


                // After more than 10 samples the ratio is the average times 1.1, rounded to two
                // places and floored at 0.05; an average of 0.04 gives 0.044, which rounds to 0.04
                // and is raised to 0.05.
                var fwRatio = Precision.Round(Math.Max(0.05, fontWSMovingAverage.Count > 10 ? (fontWSMovingAverage.CurrentAverage) * 1.1 : 0), 2);
                var rwRatio = Precision.Round(Math.Max(0.05, rearWSMovingAverage.Count > 10 ? (rearWSMovingAverage.CurrentAverage) * 1.1 : 0), 2);
                // Only the error above the learned ratio is passed to Offset, with 1 - ratio as
                // the other bound.
                var factorFw = (0.0).Offset(1 - fwRatio, Math.Max(errFont - fwRatio, 0), false);
                var factorRw = (0.0).Offset(1 - rwRatio, Math.Max(errRear - rwRatio, 0), false);

                // The stronger of the front and rear slip is kept.
                factor = Math.Max(factorFw, factorRw);
            }

            // If any wheel is almost stopped, a lock term based on ground speed is considered.
            if (minsWS < 1)
                factor = Math.Max(factor, ((1.0).Offset(5.0, calibratedFeedback.GroundSpeed)));

            // At low ground speed, a wheel above 40 indicates spinning from near standstill.
            if (calibratedFeedback.GroundSpeed < 5 && maxWS > 40)
                factor = Math.Max(factor, (5.0).Offset(80, maxWS));

            return factor;
        }

        private double FromWheelsRPS(IMotionInputData calibratedFeedback)
        {
            // The spread between the fastest and slowest wheel stands in for slip when only
            // rotation rates are available.
            var min = calibratedFeedback.WheelsRPS.Min(i => Math.Abs(i));
            var max = calibratedFeedback.WheelsRPS.Max(i => Math.Abs(i));
            var diff = max - min;

            var factor = 0.0;
            movingAverage.CheckLimits();
            // Requiring max > 1 keeps near-stationary wheels out of the baseline and avoids
            // dividing by a tiny max.
            if (max > 1)
            {
                var errV = (diff / max);
                if (!double.IsNaN(errV) && errV < 0.5 && calibratedFeedback.Brake <= 0.1 && calibratedFeedback.OrientationYawChangePerSecond < 1)
                {
                    movingAverage.Enqueue(errV);
                }
            }

            // Slip is only scored when the spread exceeds 2; frames that also meet the filters
            // below enqueue a second sample in the same call.
            if (max > 1 && max - min > 2)
            {
                var err = diff / max;

                if (!double.IsNaN(err) && err < 0.5 && err > 0.001 && calibratedFeedback.Brake <= 0.1 && calibratedFeedback.OrientationYawChangePerSecond < 1)
                {
                    movingAverage.Enqueue(err);
                }

                // A default ratio of 0.05 applies until more than 10 baseline samples exist.
                var ratio = 0.05;

                if (movingAverage.Count > 10)
                {
                    ratio = Precision.Round(movingAverage.CurrentAverage * 1.1, 2);
                }

                factor = (0.0).Offset(1 - ratio, Math.Max(err - ratio, 0), false);
            }



            // A wheel under 0.1 is treated as locked, using a ground-speed based term.
            if (min < 0.1)
                factor = Math.Max(factor, (1.0).Offset(5.0, calibratedFeedback.GroundSpeed));

            // At low ground speed, a wheel above 5 counts as spinning.
            if (calibratedFeedback.GroundSpeed < 5 && max > 5)
                factor = Math.Max(factor, (5.0).Offset(10, max));

            return factor;
        }
    }
}
