namespace TaltaZa.Signal
{
    /// <summary>
    /// Wave shapes SignalGenerator.GetValue produces.
    /// </summary>
    public enum SignalType
    {
        Sine,
        Square,
        Triangle,
        Sawtooth
    }
}
