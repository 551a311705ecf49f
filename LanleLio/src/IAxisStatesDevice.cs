namespace LanleLio
{
    /// <summary>
    /// A device that reads its axes (pedal positions) from input reports; each value runs from 0 to 1.
    /// </summary>
    public interface IAxisStatesDevice
    {
        double[] AxisStates { get; }
    }
}
