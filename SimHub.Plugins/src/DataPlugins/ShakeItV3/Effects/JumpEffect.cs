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
    /// Jump effect
    /// </summary>
    public class JumpEffect : EffectBase
    {
        /// <summary>
        /// The jump offset in ms
        /// </summary>
        private const double JUMPOFFSETMS = 80;

        /// <summary>
        /// The effect duration in ms
        /// </summary>
        private const double IMPACTDURATIONMS = 90;

        /// <summary>
        /// The last shock impact time
        /// </summary>
        private DateTime lastImpact;

        /// <summary>
        /// The last shock impact force
        /// </summary>
        private double impactForce;

        /// <summary>
        /// Initializes a new instance of the <see cref="Effect" /> class.
        /// </summary>
        /// <param name="name">The friendly name of the effect.</param>
        /// <param name="location">The location.</param>
        public JumpEffect(string name, FFBPlacement location) : base(name, location)
        {
        }

        /// <summary>
        /// Gets if the effect is supported on the current game.
        /// </summary>
        /// <param name="caps">The feedback capabilities of the game.</param>
        /// <returns></returns>
        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps) => caps.LandingEffect;

        /// <summary>
        /// Gets the effect value from the specified deltas.
        /// </summary>
        /// <param name="data">The current game data.</param>
        /// <param name="calibratedFeedback">The calibrated feedback data.</param>
        /// <param name="effectsContainerBase">The effects container base.</param>
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            // check conditions
            if (data?.GameRunning == true && data?.NewData != null && data?.OldData is not null && calibratedFeedback != null && calibratedFeedback.FeedbackCapabilities.SuspensionPosition)
            {
                // Any placement other than front or rear keeps zero force and so only ever replays
                // an earlier impact.
                double newImpactForce = 0;

                // calculate the shock delta
                if (Placement == FFBPlacement.Front)
                {
                    // The landing force is read from the previous frame, not the new one.
                    newImpactForce = data.OldData.FeedbackData.LandingFrontForce;
                }
                if (Placement == FFBPlacement.Rear)
                {
                    newImpactForce = data.OldData.FeedbackData.LandingRearForce;
                }

                // A zero force leaves the last impact in place, so the effect keeps playing until
                // its time window runs out.
                if (newImpactForce > 0)
                {
                    // store the impact values
                    lastImpact = DateTime.UtcNow;
                    impactForce = newImpactForce;
                }

                // The window stays open longer for stronger hits: the force clamped to 0..5 times
                // 90 ms plus 80 ms, so force 2 gives 260 ms and any force of 5 or more gives 530
                // ms.
                var jumpTimeMax = impactForce.Offset(0, 5, true) * IMPACTDURATIONMS + JUMPOFFSETMS;

                // check that we are still in the impact time scope
                if ((DateTime.UtcNow - lastImpact).TotalMilliseconds < jumpTimeMax)
                    return impactForce.Offset(0, 5, false);

            }
            // Returned while the game is stopped, telemetry is missing or the game does not report
            // suspension position.
            return 0;
        }
    }
}
