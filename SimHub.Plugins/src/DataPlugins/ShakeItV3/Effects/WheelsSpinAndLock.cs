/*
 * Turns telemetry into a wheel spin or lock strength. GetEffectValue sends each frame to one of
 * two paths: wheel speeds compared with ground speed when both are reported, otherwise wheel
 * rotation rates compared with each other. Each path learns a baseline slip ratio from calm frames
 * (brake at most 0.1, yaw change below 1, ratio below 0.5) in a moving average kept across calls.
 * It then subtracts a threshold of about 1.1 times that average, with a floor of 0.05, before
 * scaling the rest. Idle clears these averages, so learning starts over, and every step publishes
 * its values through AddOrUpdateMetric.
 */
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using TaltaZa;
using TaltaZa.Extensions;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    /// <summary>
    /// Represents the wheel's spins and locks effect which applies when the tire is spinning or locking
    /// </summary>
    public class WheelsSpinAndLock : EffectBase
    {
        /// <summary>
        /// One average per gear, filled only by FromGearAndRPMS; Idle does not clear it.
        /// </summary>
        Dictionary<int, TimeMovingAverage> gearRatiosAverage = new Dictionary<int, TimeMovingAverage>();

        /// <summary>
        /// Learned slip ratios for the rotation-rate path; the front and rear ones below serve the
        /// wheel-speed path.
        /// </summary>
        TimeMovingAverage movingAverage = new() { MaxSamples = 500, MaxTimeMs = 20000 };
        TimeMovingAverage frontWSMovingAverage = new() { MaxSamples = 500, MaxTimeMs = 20000 };
        TimeMovingAverage rearWSMovingAverage = new() { MaxSamples = 500, MaxTimeMs = 20000 };

        /// <summary>
        /// Initializes a new instance of the <see cref="Effect" /> class.
        /// </summary>
        /// <param name="name">The friendly name of the effect.</param>
        /// <param name="location">The location.</param>
        public WheelsSpinAndLock(string name, FFBPlacement location) : base(name, location)
        {
        }

        /// <summary>
        /// Gets the effect value from the specified deltas.
        /// </summary>
        /// <param name="data">The current game data.</param>
        /// <param name="calibratedFeedback">The calibrated feedback data.</param>
        /// <param name="effectsContainer">The effects container.</param>
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
        {
            // A frame needs a running game, a previous frame and calibrated data, or the result is
            // 0.
            if (data?.GameRunning == true &&
                data?.OldData is not null &&
                calibratedFeedback != null)
            {
                FeedbackCapabilities cap = calibratedFeedback.FeedbackCapabilities;
                FeedbackData fb = calibratedFeedback.Data;

                // When both capabilities are present the wheel-speed path wins and FromWheelsRPS
                // is not reached; with neither, the result is 0.
                if (cap.WheelsSpeed && cap.GroundSpeed)
                {
                    return FromWheelSpeed(calibratedFeedback, fb);
                }

                if (cap.WheelsRPS)
                {
                    return FromWheelsRPS(calibratedFeedback, fb);
                }
            }

            return 0;
        }

        /// <summary>
        /// Front and rear slip are measured against ground speed separately, and the larger one is
        /// used.
        /// </summary>
        private double FromWheelSpeed(CalibratedFeedbackData calibratedFeedback, FeedbackData fb)
        {
            frontWSMovingAverage.CheckLimits();
            rearWSMovingAverage.CheckLimits();

            double calc = 0;

            // WheelSpeed must hold values here, since LINQ Min and Max throw on an empty sequence.
            double minWheelSpeeds = calibratedFeedback.Data.WheelSpeed.Min(i => Math.Abs(i));
            double maxWheelSpeeds = calibratedFeedback.Data.WheelSpeed.Max(i => Math.Abs(i));

            // A null ground speed fails this test, and the 2 floor keeps the divisions below away
            // from zero.
            if (fb.GroundSpeed > 2)
            {
                // The first two entries are treated as the front wheels and the next two as the
                // rear.
                var frontSpeed = calibratedFeedback.Data.WheelSpeed.Take(2).Average();
                var rearSpeed = calibratedFeedback.Data.WheelSpeed.Skip(2).Take(2).Average();

                // Relative slip: ground speed 20 with front wheels at 22 gives |20 - 22| / 20 =
                // 0.1.
                double frontAlgo = Math.Abs((fb.GroundSpeed ?? 0) - Math.Abs(frontSpeed)) / Math.Abs(fb.GroundSpeed ?? 0);
                double rearAlgo = Math.Abs((fb.GroundSpeed ?? 0) - Math.Abs(rearSpeed)) / Math.Abs(fb.GroundSpeed ?? 0);

                // Remember
                if (fb.Brake <= .1 && fb.OrientationYawChangePerSecond < 1)
                {
                    // Ratios of 0.5 or more are left out so that real slip does not raise the
                    // learned baseline.
                    if (frontAlgo < 0.5)
                        frontWSMovingAverage.Enqueue(frontAlgo);

                    if (rearAlgo < 0.5)
                        rearWSMovingAverage.Enqueue(rearAlgo);
                }

                AddOrUpdateMetric(Placement, "Ratio front", frontAlgo.ToString("0.00"));
                AddOrUpdateMetric(Placement, "Ratio rear", rearAlgo.ToString("0.00"));
                AddOrUpdateMetric(Placement, "Ratio average front", frontWSMovingAverage.CurrentAverage.ToString("0.00"));
                AddOrUpdateMetric(Placement, "Ratio average rear", rearWSMovingAverage.CurrentAverage.ToString("0.00"));

                // Until more than 10 samples exist, the threshold is the 0.05 floor; an average of
                // 0.10 gives a threshold near 0.11.
                double replayFrontTruncate = Precision.Round(Math.Max(0.05, frontWSMovingAverage.Count > 10 ? frontWSMovingAverage.CurrentAverage * 1.1 : 0), 2);
                double replayRearTruncate = Precision.Round(Math.Max(0.05, rearWSMovingAverage.Count > 10 ? rearWSMovingAverage.CurrentAverage * 1.1 : 0), 2);

                AddOrUpdateMetric(Placement, "Truncate front", replayFrontTruncate.ToString("0.00"));
                AddOrUpdateMetric(Placement, "Truncate rear", replayRearTruncate.ToString("0.00"));


                // Only the part of the ratio above the threshold counts, measured over the range
                // that remains up to 1.
                double currentValueFront = 0.0.Offset(1 - replayFrontTruncate, Math.Max(frontAlgo - replayFrontTruncate, 0), false);
                double currentValueRear = 0.0.Offset(1 - replayRearTruncate, Math.Max(rearAlgo - replayRearTruncate, 0), false);

                AddOrUpdateMetric(Placement, "Current result front", currentValueFront.ToString("0.00"));
                AddOrUpdateMetric(Placement, "Current result rear", currentValueRear.ToString("0.00"));


                calc = Math.Max(currentValueFront, currentValueRear);
            }
            AddOrUpdateMetric(Placement, "OrientationYawChangePerSecond", fb.OrientationYawChangePerSecond.ToString("0.000"));
            AddOrUpdateMetric(Placement, "Current front samples size", frontWSMovingAverage.Count.ToString("0"));
            AddOrUpdateMetric(Placement, "Current rear samples size", rearWSMovingAverage.Count.ToString("0"));

            // A nearly stopped wheel means a lock, with strength set by ground speed through
            // Offset over 1 to 5; Math.Max keeps the stronger of the two readings.
            if (minWheelSpeeds < 1)
                calc = Math.Max(calc, 1.0.Offset(5, fb.GroundSpeed ?? 0, true));

            // Covers wheels spinning while the car is almost stationary, with strength taken from
            // the fastest wheel over 40 to 80.
            if ((fb.GroundSpeed ?? 0) < 5 && maxWheelSpeeds > 40)
                calc = Math.Max(calc, 5.0.Offset(80, maxWheelSpeeds, true));
            return calc;
        }

        /// <summary>
        /// Slip is the spread between the fastest and slowest wheel, relative to the fastest, so no
        /// ground speed is needed except for the low-speed checks at the end.
        /// </summary>
        private double FromWheelsRPS(CalibratedFeedbackData calibratedFeedback, FeedbackData fb)
        {
            double minWheelsRPS = calibratedFeedback.Data.WheelRPS.Min(i => Math.Abs(i));
            double maxWheelsRPS = calibratedFeedback.Data.WheelRPS.Max(i => Math.Abs(i));

            double diff = maxWheelsRPS - minWheelsRPS;
            double res = 0;


            movingAverage.CheckLimits();

            if (maxWheelsRPS > 1)
            {
                // Dividing by maxWheelsRPS is safe here because it is above 1; the NaN check still
                // guards the value before it is stored.
                var ratio = diff / maxWheelsRPS;
                if (!double.IsNaN(ratio) && ratio < 0.5 && fb.Brake <= .1 && fb.OrientationYawChangePerSecond < 1)
                {
                    movingAverage.Enqueue(ratio);
                    AddOrUpdateMetric(Placement, "Samples", movingAverage.GetCollectedSamples().ToString("0"));
                }
                AddOrUpdateMetric(Placement, "OrientationYawChangePerSecond", fb.OrientationYawChangePerSecond.ToString("0.000"));
                AddOrUpdateMetric(Placement, "Current samples size", movingAverage.Count.ToString("0"));
                AddOrUpdateMetric(Placement, "Ratio", ratio.ToString("0.00"));
            }

            // Only activate this effect when the wheel is really spinning
            if (maxWheelsRPS > 1 && maxWheelsRPS - minWheelsRPS > 2)
            {
                // Example: rates 10, 10, 10 and 13 give a spread of 3, above the 2 needed to get
                // here, and a ratio of 3 / 13 ≈ 0.23.
                var ratio = diff / maxWheelsRPS;

                // Learn the pattern
                if (!double.IsNaN(ratio) && ratio < 0.5 && ratio > 0.001 && fb.Brake <= 0.10 && fb.OrientationYawChangePerSecond < 1)
                {
                    movingAverage.Enqueue(ratio);
                    AddOrUpdateMetric(Placement, "Samples", movingAverage.GetCollectedSamples().ToString("0"));
                }


                // Below 11 samples the fixed 0.05 threshold is used; with the example ratio, 0.18
                // is left above it to scale.
                var truncateValue = 0.05;
                if (movingAverage.Count > 10)
                {
                    truncateValue = Precision.Round(movingAverage.CurrentAverage * 1.1, 2);
                }

                AddOrUpdateMetric(Placement, "Truncate value", truncateValue.ToString("0.00"));

                // The algo will find the right match
                res = 0.0.Offset(1 - truncateValue, Math.Max(ratio - truncateValue, 0), false);
            }

            // Lock at low speed
            if (minWheelsRPS < 0.1)
                res = Math.Max(res, 1.0.Offset(5, fb.GroundSpeed ?? 0, true));

            //Spin at high RPS but low speed
            if ((fb.GroundSpeed ?? 0) < 5 && maxWheelsRPS > 5)
                res = Math.Max(res, 5.0.Offset(10, maxWheelsRPS, true));
            // The result is the largest of the spread, lock and low-speed spin readings.
            return res;
        }

        /// <summary>
        /// Learns, for each gear, how ground speed relates to RPM percent, then treats any gap
        /// between the speed this predicts and the measured speed as slip.
        /// </summary>
        private double FromGearAndRPMS(CalibratedFeedbackData calibratedFeedback, FeedbackData fb)
        {
            if (fb.Gear != 0) //Neutral
            {
                // The average is created the first time a gear is seen, with a larger sample cap
                // than the other averages.
                var avg = gearRatiosAverage.GetOrAdd(fb.Gear, () => new TimeMovingAverage { MaxSamples = 1500, MaxTimeMs = 2000000000 });

                // GroundSpeed.Value throws when no ground speed is set, and an RPM percent of 0
                // makes this ratio infinite or NaN.
                double rpmRatio = Math.Abs(fb.GroundSpeed.Value) / fb.RPMPercent;

                AddOrUpdateMetric(Placement, "RPMRatio", rpmRatio.ToString("0.000"));
                AddOrUpdateMetric(Placement, "OrientationYawChangePerSecond", fb.OrientationYawChangePerSecond.ToString("0.000"));

                // Only calm, clutch-engaged frames above 10 of ground speed are learned, to keep
                // the stored ratio close to a no-slip value.
                if (fb.Brake <= .1 && fb.Clutch <= 10 && fb.GroundSpeed > 10 && fb.OrientationYawChangePerSecond < 1)
                {
                    avg.Enqueue(rpmRatio);
                    AddOrUpdateMetric(Placement, "RPMRatioAvg", avg.CurrentAverage.ToString("0.000"));
                }

                AddOrUpdateMetric(Placement, "Brake", fb.Brake.ToString("0.000"));
                AddOrUpdateMetric(Placement, "Clutch", fb.Clutch.ToString("0.000"));
                AddOrUpdateMetric(Placement, "Samples", avg.Count.ToString("0"));

                if (avg.Count > 10)
                {
                    // Expected speed for this gear: the learned ratio times the current RPM
                    // percent.
                    var groundSpeedFromRpm = avg.CurrentAverage * fb.RPMPercent;
                    AddOrUpdateMetric(Placement, "groundSpeed", fb.GroundSpeed.Value.ToString("0.000"));
                    AddOrUpdateMetric(Placement, "groundSpeedFromRpm", groundSpeedFromRpm.ToString("0.000"));
                    var speedDiff = Math.Abs(groundSpeedFromRpm - Math.Abs(fb.GroundSpeed.Value));
                    var speedDiffRatio = speedDiff / fb.GroundSpeed.Value;
                    AddOrUpdateMetric(Placement, "speedDiffRatio", speedDiffRatio.ToString("0.000"));
                    AddOrUpdateMetric(Placement, "speedDiff", speedDiff.ToString("0.000"));

                    // Relative speed gaps are scaled over 0.05 to 0.2, so gaps below 5 percent add
                    // little.
                    return 0.05.Offset(0.2, speedDiffRatio, false);
                }
                else
                {
                    // Placeholder values shown while a gear has too few samples.
                    AddOrUpdateMetric(Placement, "ratioRate", "-");
                    AddOrUpdateMetric(Placement, "ratioDiff", "-");
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets if the effect is supported on the current game.
        /// </summary>
        /// <param name="caps">The feedback capabilities of the game.</param>
        /// <returns></returns>
        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps) => (caps.WheelsRPS || caps.WheelsSpeed) && caps.GroundSpeed;

        /// <summary>
        /// Runs the base idle handling first, then drops the learned slip baselines, so they must
        /// be learned again afterwards.
        /// </summary>
        public override void Idle()
        {
            base.Idle();
            movingAverage.Clear();
            frontWSMovingAverage.Clear();
            rearWSMovingAverage.Clear();
        }
    }
}
