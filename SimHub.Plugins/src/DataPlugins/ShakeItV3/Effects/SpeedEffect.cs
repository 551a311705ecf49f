/*
 * Speed-driven effect: maps absolute speed from the container's LowSpeed up to a high speed. The
 * high speed is either the fixed value or, with AutoMaxSpeed, a percentage of the larger of the
 * car's default top speed and a top speed learned from frames. The learned value climbs slowly,
 * survives between calls and is cleared only by ResetData.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class SpeedEffect : EffectBase
    {
        /// <summary>
        /// Learned top speed in km/h; never decreases except through ResetData.
        /// </summary>
        private double MaxSpeed;

        public SpeedEffect(string name, GameReaderCommon.Enums.FFBPlacement location) : base(name, location)
        {
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return caps.Speed;
        }

        public override void ResetData()
        {
            this.MaxSpeed = 0;
        }

        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            // The finally block runs on every call, even without valid data, so the container
            // always shows the larger of DefaultMaxSpeed and the learned top speed.
            try
            {
                if (data?.GameRunning == true && data.OldData != null && calibratedFeedback != null)
                {
                    // Uses the calibrated GroundSpeed when present, otherwise the game's SpeedKmh.
                    var speedKmh = calibratedFeedback.Data.GroundSpeed ?? data.NewData.SpeedKmh;

                    if (speedKmh > MaxSpeed)
                    {
                        // Rises by at most 2 km/h per frame. Example: learned 100 and speed 150
                        // gives Min(102, 150) = 102, so reaching 150 takes 25 frames and a single
                        // spike barely moves it.
                        MaxSpeed = Math.Min(MaxSpeed + 2, Math.Max(speedKmh, MaxSpeed));
                    }

                    var c = effectsContainerBase as SpeedContainer;
                    c.CurrentAutoMaxSpeed = (this.MaxSpeed);
                    double highSpeed = c.HighSpeed;
                    if (c.AutoMaxSpeed)
                    {
                        // Example: DefaultMaxSpeed 200, learned 180 and MaxSpeedPercent 90 gives a
                        // high speed of 200 × 90 / 100 = 180.
                        highSpeed = Math.Max(calibratedFeedback?.Data?.DefaultMaxSpeed ?? 0, this.MaxSpeed) * c.MaxSpeedPercent / 100;
                    }

                    return MathExtensions.Offset(c.LowSpeed, highSpeed, Math.Abs(speedKmh));
                }

                return 0;
            }

            finally
            {
                (effectsContainerBase as SpeedContainer).CurrentAutoMaxSpeed = Math.Max(calibratedFeedback?.Data?.DefaultMaxSpeed ?? 0, this.MaxSpeed);
            }
        }
    }
}
