/*
 * Per-wheel vibration that uses the first source available, in fixed order: the game's direct
 * motor feedback (only for non-audio outputs), direct suspension feedback, calibrated suspension
 * velocity, then roll. Direct sources return the game's value at the wheel's index and switch
 * Calibrating off. Calibrated sources copy the calibrating flag, completion and computed
 * auto-threshold onto the container. Algorythm records which path produced the value.
 */
using System.Collections.Generic;
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects.Helpers;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class WheelVibrationEffect : EffectBase
    {
        private Queue<double> pastData = new Queue<double>();

        public WheelVibrationEffect(string name, FFBPlacement location) : base(name, location)
        {
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            // Direct motor feedback is not part of this check; it is only tried once the effect is
            // enabled.
            return caps.SuspensionVelocity || caps.HasYawPitchOrRoll || caps.DirectSuspensionFeedback;
        }

        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            if (data?.GameRunning == true && data.OldData != null && calibratedFeedback != null)
            {
                WheelsVibrationContainer container = effectsContainerBase as WheelsVibrationContainer;

                var caps = calibratedFeedback.FeedbackCapabilities;
                // Audio outputs skip the motor data and fall through to the next source.
                if (caps.DirectSuspensionFeedbackMotors && !effectsContainerBase.Output.IsAudio)
                {
                    effectsContainerBase.Calibrating = false;
                    Algorythm = "Direct game feedback (Motors)";
                    // PlacementToIndex picks this wheel's slot in the per-wheel arrays.
                    return calibratedFeedback.Data.DirectSuspensionFeedbackMotors[EffectHelper.PlacementToIndex(Placement)];
                }
                else if (caps.DirectSuspensionFeedback)
                {
                    effectsContainerBase.Calibrating = false;
                    Algorythm = "Direct game feedback";
                    return calibratedFeedback.Data.DirectSuspensionFeedback[EffectHelper.PlacementToIndex(Placement)];
                }
                else if (caps.SuspensionVelocity)
                {
                    ICalibrationData calibrationData = calibratedFeedback.CalibrationDataProvider.GetSuspensionCalibration(data);
                    double[] suspensionVelocity = calibratedFeedback.Data.SuspensionVelocity;
                    Algorythm = "Suspension velocity";
                    return ProcessEffect(effectsContainerBase, container, caps, calibrationData, suspensionVelocity);
                }
                else if (caps.HasYawPitchOrRoll)
                {
                     // Range is 0 to AutocalibrationMax with the container's auto-threshold; the
                     // threshold computed here is written back to CurrentAutoThreshHoldValue for
                     // display.
                     WheelEffectResult r = EffectHelper.WheelEffectFromRoll(Placement, data, calibratedFeedback, 0, container.AutocalibrationMax, container.AutoThresholdValue);
                    Algorythm = "Roll";
                    effectsContainerBase.Calibrating = r.IsCalibrating;
                    effectsContainerBase.CalibrationCompletion = r.AutocalibrationCompletion;
                    container.CurrentAutoThreshHoldValue = r.ThresholdValue;
                    return r.Value;
                }
            }

            // Reached when data is invalid or no source matched; the effect then outputs 0.
            this.pastData.Clear();
            return 0;
        }

        private double ProcessEffect(EffectsContainerBase effectsContainerBase, WheelsVibrationContainer c, FeedbackCapabilities caps, ICalibrationData calibrationData, double[] suspensionVelocity)
        {
            // Unlike WheelImpactEffect, this path uses the game's own
            // SuspensionVelocityCalibrationRate.
            WheelEffectResult res = EffectHelper.WheelEffectFromData(calibrationData, suspensionVelocity, this.Placement, 0, c.AutocalibrationMax, c.AutoThresholdValue, caps.SuspensionVelocityCalibrationRate);

            effectsContainerBase.Calibrating = res.IsCalibrating;
            c.CurrentAutoThreshHoldValue = res.ThresholdValue;
            effectsContainerBase.CalibrationCompletion = res.AutocalibrationCompletion;
            return res.Value;
        }
    }
}
