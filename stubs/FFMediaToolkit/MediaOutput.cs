// Stand-in for FFMediaToolkit's MediaOutput (outside library, not served): the video file being written. The
// Telemetry video part only declares a field of it (its frames go to an ffmpeg process), so it has no members.
namespace FFMediaToolkit.Encoding
{
    public class MediaOutput
    {
    }
}
