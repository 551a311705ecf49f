/*
 * Four game states stored as int: OFF is 0 and PAUSE is 3.
 */
namespace GameReaderCommon.Enums
{
    public enum GAME_STATUS:int
    {
        OFF,
        REPLAY,
        LIVE,
        PAUSE
    }
}
