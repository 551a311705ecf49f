namespace GameReaderCommon.Replays
{
    /// <summary>
    /// Reads recorded samples one at a time into Data; Reset rewinds to the start.
    /// </summary>
    public interface IReplayReader<T>
    {
        void Close();

        /// <summary>
        /// Returns false when no more samples remain; deserialize false advances without filling
        /// Data.
        /// </summary>
        bool Read(bool deserialize = true);

        void Reset();

        ReplayStatus GetStatus();

        T Data { get; }
    }
}
