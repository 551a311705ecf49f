namespace GameReaderCommon
{
    /// <summary>
    /// testLap comes with the lap number and the manager raising the event.
    /// </summary>
    public delegate void NewLapDelegate(int completedLapNumber, bool testLap, IGameManager manager);
}
