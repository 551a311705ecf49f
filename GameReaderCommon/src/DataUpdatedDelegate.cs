/*
 * Callback signature passing a GameData value together with the IGameManager it concerns.
 */
namespace GameReaderCommon
{
    public delegate void DataUpdatedDelegate(GameData data, IGameManager manager);
}
