namespace GameReaderCommon
{
    /// <summary>
    /// How the hub computes gaps: from track position and a reference lap time, or from the
    /// micro-sector times kept in each car's delta store.
    /// </summary>
    public enum SimhubGapMode
    {
        TrackPosition,
        MicroSectors
    }
}
