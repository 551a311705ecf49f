/*
 * Spectator variant of RF2Manager using the fixed game code "RFactor2": it always reports in-race
 * and spectating, never paused, and supplies freshly constructed feedback objects.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace RfactorReader
{
    public class RF2SpectatorManager : RF2Manager
    {
        public RF2SpectatorManager() : base("RFactor2") { }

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
        /// The contextual flag is ignored; every call returns a default-constructed capabilities
        /// object.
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
