/*
 * Sets IgnorePitLaneChangeForMotion to true on the given capabilities and returns them for
 * chaining.
 */
namespace GameReaderCommon.Feedback
{
    public static class FeedbackCapabilitiesExtensions
    {
        public static FeedbackCapabilities IgnorePitLaneChangeForMotion(this FeedbackCapabilities caps)
        {
            caps.IgnorePitLaneChangeForMotion = true;
            return caps;
        }
    }
}
