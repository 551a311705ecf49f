/*
 * Sends a one-frame pulse when an aircraft gains a ground contact, by comparing the ground contact
 * count with the count from the previous frame.
 */
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class TouchDownEffect : EffectBase, IPulseEffect
    {
        /// <summary>
        /// Null means there is no previous count yet, so the next frame only records a count and
        /// cannot trigger a pulse.
        /// </summary>
        private int? lastFlightGroundContactsCount = null;
        public TouchDownEffect(string name) : base(name, FFBPlacement.All)
        {
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return caps.FlightGroundContactsCount;
        }

        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            if (data?.GameRunning == true && data.OldData != null && calibratedFeedback != null)
            {
                try
                {
                    if (this.lastFlightGroundContactsCount != null)
                    {
                        // Only an increase triggers: going from 0 to 2 contacts returns 1, while
                        // staying at 2 or dropping to 1 returns 0.
                        if (calibratedFeedback.Data.FlightGroundContactsCount > (this.lastFlightGroundContactsCount ?? 0))
                        {
                            this.AddPulse();
                            return 1;
                        }
                    }
                }
                finally
                {
                    // The finally block stores the current count even after the early return, so
                    // one touchdown fires only once.
                    this.lastFlightGroundContactsCount = calibratedFeedback.Data.FlightGroundContactsCount;
                }
            }
            else
            {
                // Clearing the count when no game data is available stops a stale count from being
                // compared after the game starts again.
                this.lastFlightGroundContactsCount = null;
            }
            return 0;
        }
    }
}
