namespace GameReaderCommon.Replays
{
    /// <summary>
    /// Outcome of reading one replay record: a record was read, the end was reached, the read
    /// failed, or the next record is not due yet.
    /// </summary>
    public enum ReadResult
    {
        Success,
        Finished,
        Failed,
        NotOnTime
    }
}
