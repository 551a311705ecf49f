/*
 * Computes a flight vibration from how fast the aircraft pitches and rolls. The result is only
 * offered for flight games that report at least one rotation velocity.
 */
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using System;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class FlightsWingsLoadEffect : EffectBase
    {
        public FlightsWingsLoadEffect(string name, FFBPlacement location) : base(name, location)
        {
        }

        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainers.EffectsContainerBase effectsContainer)
        {
            if (data?.GameRunning == true && data.NewData != null && calibratedFeedback != null)
            {
                var container = effectsContainer as EffectsContainers.FlightsWingsLoadContainer;

                // Pitch velocity is doubled and roll velocity is halved before they are combined,
                // so pitch counts four times as much as roll in each squared term: pitch 30 and
                // roll 40 give sqrt(60² + 20²) ≈ 63.2.
                var value = Math.Sqrt(Math.Pow(calibratedFeedback.Data.PitchChangeVelocity.GetValueOrDefault() * 2, 2) + Math.Pow(calibratedFeedback.Data.RollChangeVelocity.GetValueOrDefault() / 2, 2));
                var maxVelecity =  150;

                // Sensitivity is a percentage of 150: sensitivity 40 gives 150 − 60 = 90,
                // sensitivity 100 gives 0, and sensitivity 0 gives 150.
                var lowThreshold = maxVelecity - (container.Sensitivity / 100d) * maxVelecity; // the lower the sensitivty, the higher the threshold

                // Offset is given 0 and the threshold along with the velocity, and its result is
                // squared before it is returned as a float.
                return (float)Math.Pow(MathExtensions.Offset(0, lowThreshold, value), 2);
            }

            return 0;
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return caps.GameFamily == GameFamily.Flight
                && (caps.RollChangeVelocity || caps.PitchChangeVelocity || caps.YawChangeVelocity);
        }
    }
}
