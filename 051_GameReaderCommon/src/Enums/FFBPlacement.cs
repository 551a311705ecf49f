namespace GameReaderCommon.Enums
{
    /// <summary>
    /// Where on the vehicle an effect applies; All covers every wheel.
    /// </summary>
    public enum FFBPlacement
    {
        All,
        Front,
        Rear,
        Left,
        Right,
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight,
        
    }
}
