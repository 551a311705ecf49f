/*
 * Produces the ABS vibration effect. While the game runs and the car moves, it returns an output
 * scaled by speed whenever the ABS flag is set. It also adds pulses at a limited rate so that
 * pulse-driven outputs can follow ABS activity.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using System;
using Loc = WelraLix.Localization;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    [Loc.Translate]
    public class ABSActiveEffect : EffectBase, IPulseEffect
    {
        public ABSActiveEffect() : base("ABS Active", GameReaderCommon.Enums.FFBPlacement.Left)
        {
        }


        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return caps.ABSActive;
        }

        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
        {
            // A stopped car, missing data or a game that is not running falls through to the reset
            // below, so pulses never linger after the car stops.
            if (data.GameRunning && data.NewData != null && Math.Abs(data.NewData.SpeedKmh) > 0)
            {
                if (data.NewData.ABSActive > 0)
                {
                    // Allows at most one pulse every 40 ms for as long as ABS stays active.
                    if ((DateTime.UtcNow - this.GetLastPulseAdded()).TotalMilliseconds > 40)
                    {
                        this.AddPulse();
                    }
                }

                // The output is 0 without ABS. With ABS, the speed over the 0–10 km/h range is
                // mapped onto a 0.5–1 factor.
                return (data.NewData.ABSActive > 0 ? 1 : 0) * Math.Abs(data.NewData.SpeedKmh).Map(0, 10, 0.5, 1, true);
            }

            this.ResetPulses();
            return 0;
        }
    }
}
