/*
 * Immutable pairing of a zero-based hardware output channel with display labels, turning the
 * hardware index and a SimHub channel index into one-based text and giving the first four SimHub
 * channels speaker-position names.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio
{
    public sealed class AudioHardwareChannelRoute
    {
        public AudioHardwareChannelRoute(int hardwareChannelIndex, int simHubChannelIndex, bool isHardwareChannelAvailable)
        {
            HardwareChannelIndex = hardwareChannelIndex;
            // Shown one-based: index 0 becomes "#1".
            HardwareChannelLabel = string.Format("#{0}", hardwareChannelIndex + 1);
            // Only the label is kept; the SimHub index itself is not stored.
            SimHubChannelLabel = GetSimHubChannelLabel(simHubChannelIndex);
            IsHardwareChannelAvailable = isHardwareChannelAvailable;
        }

        public int HardwareChannelIndex { get; }

        public string HardwareChannelLabel { get; }

        public string SimHubChannelLabel { get; }

        public bool IsHardwareChannelAvailable { get; }

        private static string GetSimHubChannelLabel(int channelIndex)
        {
            switch (channelIndex)
            {
                case 0:
                    return "Custom channel #1 - Left / Front left / Front / Mono 1";
                case 1:
                    return "Custom channel #2 - Right / Front right / Rear / Mono 2";
                case 2:
                    return "Custom channel #3 - Rear left";
                case 3:
                    return "Custom channel #4 - Rear right";
                // Any other index, including negatives, gets a generic one-based label, e.g. 5
                // becomes "Custom channel #6".
                default:
                    return string.Format("Custom channel #{0}", channelIndex + 1);
            }
        }
    }
}
