/*
 * Turns per-corner telemetry into a wheel effect value scaled between calibration bounds.
 * WheelEffectFromData reads the corner value chosen by PlacementToIndex. WheelEffectFromRoll sends
 * the positive part of one roll delta to the left corners and the negative part to the right
 * corners. Both fill in calibration progress first, so progress is reported even when no value is
 * computed, and both can remove an automatic threshold through ApplyThreshold.
 */
using GameReaderCommon;
using System;
using System.Linq;
using GameReaderCommon.Enums;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects.Helpers
{
    internal class EffectHelper
    {
        /// <summary>
        /// Maps the four laterale placements to slots 0 to 3 (front left, front right, rear left,
        /// rear right); any other placement falls through to 0, the front-left slot.
        /// </summary>
        public static int PlacementToIndex(FFBPlacement placement)
        {
            switch (placement)
            {
                case FFBPlacement.FrontLeftLaterale:
                    return 0;
                case FFBPlacement.FrontRightLaterale:
                    return 1;
                case FFBPlacement.RearLeftLaterale:
                    return 2;
                case FFBPlacement.RearRightLaterale:
                    return 3;
            }

            return 0;
        }

        /// <summary>
        /// Swaps left and right on the same axle; any placement other than the four laterale ones
        /// yields FrontLeftLaterale.
        /// </summary>
        public static FFBPlacement OppositeSide(FFBPlacement placement)
        {
            switch (placement)
            {
                case FFBPlacement.FrontLeftLaterale:
                    return FFBPlacement.FrontRightLaterale;
                case FFBPlacement.FrontRightLaterale:
                    return FFBPlacement.FrontLeftLaterale;
                case FFBPlacement.RearLeftLaterale:
                    return FFBPlacement.RearRightLaterale;
                case FFBPlacement.RearRightLaterale:
                    return FFBPlacement.RearLeftLaterale;
            }

            return FFBPlacement.FrontLeftLaterale;
        }

        /// <summary>
        /// Removes a dead zone of size threshold from the magnitude, rescales the rest and keeps
        /// the sign. Example: value -0.6 with threshold 0.2 gives -(0.4 / 0.8) = -0.5; any
        /// magnitude at or below 0.2 gives 0.
        /// </summary>
        private static double ApplyThreshold(double value, double threshold) => Math.Max(0, Math.Abs(value) - threshold) / (1 - threshold) * Math.Sign(value);

        public static WheelEffectResult WheelEffectFromData(
            ICalibrationData calibrationData,
            double[] values,
            FFBPlacement location,
            double min,
            double max,
            double autoThreshold,
            double basePercentile = 99)
        {
            var ret = new WheelEffectResult();
            var minBound = calibrationData.GetBound(min, basePercentile);
            var maxBound = calibrationData.GetBound(max, basePercentile);

            ret.IsCalibrating = !calibrationData.IsReady;
            ret.AutocalibrationCompletion = calibrationData.Completion;

            // Equal bounds, or a NaN in any corner value and not just the selected one, leave
            // Value as the new result holds it; only the calibration fields are filled.
            if (minBound != maxBound)
            {
                if (values.All(i => !double.IsNaN(i)))
                {
                    // The sign of the raw corner value is reapplied after Offset and LClamp work
                    // on its magnitude. values must have an entry at the placement's index, which
                    // is up to 3 for rear right.
                    ret.Value = Math.Sign(values[PlacementToIndex(location)])
                                * MathExtensions.LClamp(
                                    MathExtensions.Offset(minBound, maxBound, Math.Abs(values[PlacementToIndex(location)]), false), 0);

                    // A threshold of 5 or below turns the automatic threshold off. Otherwise the
                    // percentile becomes a percentage of maxBound: percentile value 2 with
                    // maxBound 10 gives ThresholdValue 20, and ApplyThreshold uses 0.2.
                    if (autoThreshold > 5)
                    {
                        double thresholdValue = calibrationData.GetUnderlyingAutocalibration().GetPercentile(autoThreshold, true);

                        ret.ThresholdValue = thresholdValue / maxBound * 100;
                        ret.Value = ApplyThreshold(ret.Value, ret.ThresholdValue / 100);
                    }

                    return ret;
                }

            }

            return ret;
        }

        public static WheelEffectResult WheelEffectFromRoll(
            FFBPlacement placement, GameData data, CalibratedFeedbackData calibratedFeedback,
            double min, double max,
            double autoThreshold)
        {
            var ret = new WheelEffectResult();
            var calibrationData = calibratedFeedback.CalibrationDataProvider.GetRollDeltaCalibration(data, false);

            ret.IsCalibrating = !calibrationData.IsReady;
            ret.AutocalibrationCompletion = calibrationData.Completion;

            // Roll bounds use the capabilities' YawPitchRollCalibrationRate where
            // WheelEffectFromData uses basePercentile.
            var minBound = calibrationData.GetBound(min, calibratedFeedback.FeedbackCapabilities.YawPitchRollCalibrationRate);
            var maxBound = calibrationData.GetBound(max, calibratedFeedback.FeedbackCapabilities.YawPitchRollCalibrationRate);

            // A value is produced only once the roll delta queue holds exactly 7 entries; before
            // that the result carries calibration state only.
            if (calibratedFeedback.CalibrationDataProvider.RollDeltaQueue.Count == 7)
            {
                double rollDelta = calibratedFeedback.CalibrationDataProvider.GetRollDelta();
                int index = PlacementToIndex(placement);

                // Left corners (indices 0 and 2) take the positive part of the roll delta and
                // right corners the negated negative part: rollDelta -0.3 gives 0 on the left and
                // 0.3 on the right, before Offset.
                if (index == 0 || index == 2)
                {
                    ret.Value = MathExtensions.LClamp(MathExtensions.Offset(minBound, maxBound, Math.Max(0, rollDelta), false), 0);
                }
                else
                {
                    ret.Value = MathExtensions.LClamp(MathExtensions.Offset(minBound, maxBound, Math.Max(0, -rollDelta), false), 0);
                }

                // Same threshold path as WheelEffectFromData, but skipped when the roll
                // calibration is a preset.
                if (autoThreshold > 5 && !calibrationData.IsPreset())
                {
                    double thresholdValue = calibrationData.GetUnderlyingAutocalibration().GetPercentile(autoThreshold, true);

                    ret.ThresholdValue = thresholdValue / maxBound * 100;
                    ret.Value = ApplyThreshold(ret.Value, ret.ThresholdValue / 100);
                }

                return ret;
            }

            return ret;
        }
    }
}
