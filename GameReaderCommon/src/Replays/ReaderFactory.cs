namespace GameReaderCommon.Replays
{
    /// <summary>
    /// Opens a recorded replay file for playback.
    /// </summary>
    public static class ReaderFactory
    {
        public static IReplayReader<T> GetReader<T>(string fileName)
        {
            return new ReplayReader<T>(fileName);
        }
    }
}
