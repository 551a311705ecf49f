/*
 * Per-wheel impact effect, offered only for the Codemasters family. Suspension velocity is
 * preferred; if it is absent, vehicle roll is used. Both paths compute the value in EffectHelper
 * and copy the calibrating flag and completion onto the container. Algorythm is set to name the
 * source used. The lower bound is the container's AutocalibrationMin, and the upper bound is fixed
 * at 100.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.Enums;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using TaltaZa.Extensions;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects.Helpers;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class WheelImpactEffect : EffectBase
    {
        public WheelImpactEffect(string name, FFBPlacement location) : base(name, location)
        {
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            // Needs suspension velocity or yaw/pitch/roll data, and in either case a
            // Codemasters-family game.
            return ((caps.SuspensionVelocity || caps.YawPitchRoll) && caps.GameFamily == GameFamily.Codemasters);
        }

        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            if (data?.GameRunning == true && data.OldData != null && calibratedFeedback != null)
            {
                WheelsImpactContainer container = effectsContainerBase as WheelsImpactContainer;

                var caps = calibratedFeedback.FeedbackCapabilities;
                double minSpPercent = container.AutocalibrationMin;
                int maxSpPercent = 100;

                if (caps.SuspensionVelocity)
                {
                    ICalibrationData calibrationData = calibratedFeedback.CalibrationDataProvider.GetSuspensionCalibration(data);
                    double[] suspensionVelocity = calibratedFeedback.Data.SuspensionVelocity;
                    Algorythm = "Suspension velocity";
                    return ProcessEffect(effectsContainerBase, minSpPercent, maxSpPercent, calibrationData, suspensionVelocity);
                }
                else if (caps.HasYawPitchOrRoll)
                {
                    // Passes 0 in the argument slot where WheelVibrationEffect passes its
                    // auto-threshold value.
                    var res = EffectHelper.WheelEffectFromRoll(Placement, data, calibratedFeedback, minSpPercent, maxSpPercent, 0);
                    effectsContainerBase.Calibrating = res.IsCalibrating;
                    effectsContainerBase.CalibrationCompletion = res.AutocalibrationCompletion;
                    Algorythm = "Roll";
                    return res.Value;
                }
            }
            // Reached when data is invalid or neither source is available.
            return 0;
        }


        private double ProcessEffect(EffectsContainerBase effectsContainerBase, double min, int max, ICalibrationData calibrationData, double[] suspensionVelocity)
        {
            // Passes threshold 0 and a fixed 99 in the slot where WheelVibrationEffect passes the
            // game's SuspensionVelocityCalibrationRate.
            WheelEffectResult result = EffectHelper.WheelEffectFromData(calibrationData, suspensionVelocity, Placement, min, max, 0, 99);
            effectsContainerBase.Calibrating = result.IsCalibrating;
            effectsContainerBase.CalibrationCompletion = result.AutocalibrationCompletion;
            return result.Value;
        }
    }
}
