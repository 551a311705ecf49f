/*
 * Callback signature passing a running flag and the manager it concerns.
 */
namespace GameReaderCommon
{
    public delegate void GameRunningChangedDelegate(bool running,IGameManager manager);
}
