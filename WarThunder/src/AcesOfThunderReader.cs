/*
 * Reuses the War Thunder reader unchanged except for its capability report, where the base motion
 * note is replaced with Aces Of Thunder wording.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace WarThunder
{
	public class AcesOfThunderReader : WarThunderReader
	{
		protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
		{
			var caps = base.GD_GetFeedbackCapabilities(contextual);
			caps.MotionNotes = "Aces Of Thunder telemetry does not provide accurate motion data. Effects are limited to planes and data might be missing for some of them.";

			return caps;
		}
	}
}
