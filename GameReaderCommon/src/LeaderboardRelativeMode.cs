namespace GameReaderCommon
{
    /// <summary>
    /// Which cars the relative leaderboard keeps: those on track only, also those in the pit lane,
    /// or also those in their pit box.
    /// </summary>
    public enum LeaderboardRelativeMode
    {
        Track,
        TrackPitLane,
        TrackPitLanePit
    }
}
