namespace GameReaderCommon.Replays
{
    /// <summary>
    /// Reads recorded samples one at a time into Data; Reset rewinds to the start.
    /// </summary>
    public interface IReplayReader<T>
    {
        void Close();

        /// <summary>
        /// Returns Finished when no more samples remain.
        /// </summary>
        ReadResult Read();

        void Reset();

        ReplayStatus GetStatus();

        T Data { get; }
    }
}
