/*
 * Spectator variant of the rFactor 2 reader, created with the RFactor2 game code, that always
 * reports being in a race and spectating and never paused.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace RfactorReader
{
    public class RF2SpectatorManager : RF2Manager
    {
        public RF2SpectatorManager() : base("RFactor2")
        {

        }

        public override bool IsGameInRace()
        {
            return true;
        }
        public override bool IsSpectating()
        {
            return true;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        /// <summary>
        /// Feedback is disabled by returning newly constructed, unfilled capability and data
        /// objects.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities();
        }

        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData();
        }
    }
}
