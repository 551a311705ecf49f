namespace GameReaderCommon
{
    /// <summary>
    /// Describes a track for display, with optional picture bytes.
    /// </summary>
    public class GameTrack
    {
        public string Name { get; set; }

        /// <summary>
        /// Example: "spa-with-endurance"
        /// </summary>
        public string TrackCode { get; set; }

        /// <summary>
        /// Example: "spa"
        /// </summary>
        public string Track { get; set; }

        /// <summary>
        /// Example: "with-endurance"
        /// </summary>
        public string TrackConfig { get; set; } // e.g. "with-endurance"

        public byte[] Picture { get; set; }
    }
}
