using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System;
using System.Linq;
using TaltaZa.Extensions;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    /// <summary>
    /// TC Active Effect
    /// </summary>
    public class TCActiveEffect : EffectBase, IPulseEffect
    {
        public TCActiveEffect() : base("TC Active", FFBPlacement.Left) { }

        /// <summary>
        /// Gets if the effect is supported on the current game.
        /// </summary>
        /// <param name="caps">The feedback capabilities of the game.</param>
        /// <returns></returns>
        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps) => caps.TCActive;

        /// <summary>
        /// Gets the effect value from the specified deltas.
        /// </summary>
        /// <param name="data">The current game data.</param>
        /// <param name="calibratedFeedback">The calibrated feedback data.</param>
        /// <param name="effectsContainer">The effects container.</param>
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
        {
            // Unlike the other effects there is no null check on data, so a null argument throws
            // here.
            if (data.GameRunning && data.NewData != null && Math.Abs(data.NewData.SpeedKmh) > 0)
            {
                //Add pulses
                if (data.NewData.TCActive > 0)
                {
                    // Pulses are added at most once every 40 ms while traction control is active.
                    if ((DateTime.UtcNow - this.GetLastPulseAdded()).TotalMilliseconds > 40)
                        this.AddPulse();
                }

                // Strength scales from 0.5 when stopped to 1 at 10 km/h and above, and is zero
                // when TC is off.
                return (data.NewData.TCActive > 0 ? 1 : 0) * Math.Abs(data.NewData.SpeedKmh).Map(0, 10, 0.5, 1, true);
            }
            else
            {
                // Stopping the game or the car clears pending pulses so none play on resume.
                this.ResetPulses();
            }

            return 0;
        }
    }
}
