namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    /// <summary>
    /// An effect that fires pulses; its pulse counters are kept by IPulseEffectExtensions.
    /// </summary>
    public interface IPulseEffect
    {
    }

    /// <summary>
    /// A pulse effect that is always rendered as pulses, whatever the output manager's choice.
    /// </summary>
    public interface IForcedPulseEffect
    {
    }

    /// <summary>
    /// An effect rendered from a sound bank event rather than a tone.
    /// </summary>
    public interface IBankEffect
    {
        string GetEventName();
    }
}
