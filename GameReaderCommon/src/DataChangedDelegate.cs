/*
 * Callback signature passing a manager and its raw data sample typed only as object.
 */
namespace GameReaderCommon
{
    public delegate void DataSampleChangedDelegate(IGameManager manager, object rawData);
}
