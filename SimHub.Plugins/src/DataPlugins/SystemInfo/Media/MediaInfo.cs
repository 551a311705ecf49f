// Written for the system info providers: what a media provider reports and the dash media items read; no file declared it.
namespace SimHub.Plugins.DataPlugins.SystemInfo.Media
{
    /// <summary>
    /// The media now playing: artist, title and the cover picture's encoded bytes.
    /// </summary>
    public class MediaInfo
    {
        public string Artist { get; set; }
        public string Title { get; set; }
        public byte[] Cover { get; set; }
    }
}
