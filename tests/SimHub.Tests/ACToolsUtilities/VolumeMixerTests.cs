using ACToolsUtilities;
using Xunit;

namespace SimHub.Tests.ACToolsUtilities
{
    public class VolumeMixerTests
    {
        [Fact]
        public void AnApplicationWithoutAnAudioSessionHasNoVolumeToReadOrSet()
        {
            // -1 is never a process id, so no audio session can match it.
            const int noSuchProcess = -1;

            // Setting volume or mute with no session must not throw.
            VolumeMixer.SetApplicationVolume(noSuchProcess, 50);
            VolumeMixer.SetApplicationMute(noSuchProcess, true);

            Assert.Null(VolumeMixer.GetApplicationVolume(noSuchProcess));
            Assert.Null(VolumeMixer.GetApplicationMute(noSuchProcess));
        }
    }
}
