namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Ramp-down settings shared by the rumble containers, read by the rumble effect and its editor.
    /// </summary>
    public interface IWheelsRumbleContainer
    {
        bool UseVibrationRampDown { get; }

        double RampDownDelay { get; }

        double RampDownTo { get; }
    }
}
