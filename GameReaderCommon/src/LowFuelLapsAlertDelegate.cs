namespace GameReaderCommon
{
    /// <summary>
    /// remainingLaps is a double, so fractions of a lap can be passed.
    /// </summary>
    public delegate void LowFuelLapsAlertDelegate(double remainingLaps, IGameManager manager);
}
