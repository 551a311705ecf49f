/*
 * Declares the leaderboard gap mode and replay mode enums.
 */
namespace GameReaderCommon
{
    public enum LeaderBoardGapMode
    {
        Game,
        SimHub
    }

    public enum ReplayModes
    {
        Live,
        Record,
        Replay
    }
}
