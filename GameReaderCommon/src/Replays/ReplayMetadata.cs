using System;
using PropertyChanged;

namespace GameReaderCommon
{
    /// <summary>
    /// What is kept beside a replay file (as "file.metadata"): the game and reader, car, track,
    /// recording span and the user's description.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ReplayMetadata
    {
        public string GameAndReader { get; set; }
        public string CarModel { get; set; }
        public string TrackName { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Description { get; set; }
        /// <summary>Made for a replay that had no metadata file (to hold a comment).</summary>
        public bool IsEmpty { get; set; }
    }
}
