using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    /// <summary>
    /// SpeedCurvingEffect effect
    /// </summary>
    public class SpeedCurvingEffect : EffectBase
    {
        /// <summary>
        /// Learned top speed; it only grows, and ResetData clears it.
        /// </summary>
        private double MaxSpeed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Effect" /> class for localized speed effect.
        /// </summary>
        /// <param name="name">The friendly name of the effect.</param>
        /// <param name="location">The location.</param>
        public SpeedCurvingEffect(string name, FFBPlacement location) : base(name, location)
        {
        }

        /// <summary>
        /// Gets if the effect is supported on the current game.
        /// </summary>
        /// <param name="caps">The feedback capabilities of the game.</param>
        /// <returns></returns>
        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps) => caps.Speed;

        public override void ResetData()
        {
            // Clearing it restarts the learning, so the auto high speed falls back to the
            // calibrated default until new speeds are seen.
            MaxSpeed = 0;
        }

        /// <summary>
        /// Gets the effect value from the specified deltas.
        /// </summary>
        /// <param name="data">The current game data.</param>
        /// <param name="calibratedFeedback">The calibrated feedback data.</param>
        /// <param name="effectsContainerBase">The effects container base.</param>
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            try
            {
                // check conditions
                if (data?.GameRunning == true && data?.OldData is not null && calibratedFeedback != null)
                {
                    // Calibrated ground speed is used when available, otherwise the reported km/h
                    // speed.
                    double speed = calibratedFeedback?.Data?.GroundSpeed ?? data.NewData.SpeedKmh;

                    // store the MaxSpeed
                    if (speed > MaxSpeed)
                        MaxSpeed = Math.Min(MaxSpeed + 2, Math.Max(speed, MaxSpeed));

                    // cast to proper container
                    LocalizedSpeedContainer container = effectsContainerBase as LocalizedSpeedContainer;
                    // The cast gives null for any other container type, and this line would then
                    // throw.
                    container.CurrentAutoMaxSpeed = MaxSpeed;

                    double strength = 0;
                    // get the high speed value
                    double highSpeed = container.HighSpeed;
                    if (container.AutoMaxSpeed)
                    {
                        // calculate the HighSpeed on the MaxSpeed recorded value
                        highSpeed = Math.Max(calibratedFeedback?.Data?.DefaultMaxSpeed ?? 0, MaxSpeed) * container.MaxSpeedPercent / 100;
                    }

                    // The yaw rate is negated on the right side so that turning one way
                    // strengthens one side and weakens the other.
                    if (Placement == FFBPlacement.SteeringWheelRightLateral)
                        strength = calibratedFeedback.Data.OrientationYawChangePerSecond * -1;
                    else
                        strength = calibratedFeedback.Data.OrientationYawChangePerSecond * 1;

                    // The speed scales from the low speed to the high speed, using its absolute
                    // value so reversing counts as well.
                    double value = ((double)container.LowSpeed).Offset(highSpeed, Math.Abs(speed), true);

                    // Curvature 1 gives a range of 100 and curvature 100 gives 1, so a higher
                    // curvature reacts to smaller yaw rates.
                    double offsetPower = (101 - (double)container.Curvature) / 100 * 100;
                    // Clamped to -1..1: yaw at -range gives -1, zero yaw gives 0, +range gives 1.
                    double curve = ((2 * (-1 * offsetPower).Offset(offsetPower, strength, true)) - 1);

                    if (!container.OnlyInTurns)
                        value -= value * curve;
                    else
                        value *= Math.Max(0, -curve * 2);

                    return value;
                }
                return 0;
            }
            finally
            {
                (effectsContainerBase as LocalizedSpeedContainer).CurrentAutoMaxSpeed = Math.Max(calibratedFeedback?.Data?.DefaultMaxSpeed ?? 0, MaxSpeed);
            }
        }

    }
}
