// Written for SimHub.Plugins: what a custom game turns into telemetry; no file declared it.
namespace SimHub.Plugins.CustomGames;

/// <summary>
/// Which controller inputs make a custom game's telemetry. Pedals are read from properties (for example a joystick
/// axis) and scaled from InputMin..InputMax to 0..100; gears follow the presses of two inputs.
/// </summary>
[PropertyChanged.AddINotifyPropertyChangedInterface]
public class InputsToTelemetrySettings
{
    public string ThrottleProperty { get; set; }

    public string BrakeProperty { get; set; }

    public string ClutchProperty { get; set; }

    /// <summary>
    /// Raw value of a released pedal.
    /// </summary>
    public double InputMin { get; set; } = 0;

    /// <summary>
    /// Raw value of a fully pressed pedal.
    /// </summary>
    public double InputMax { get; set; } = 100;

    /// <summary>
    /// Full input names ("PluginTypeName.input") that shift up and down.
    /// </summary>
    public string GearUpInput { get; set; }

    public string GearDownInput { get; set; }

    public int MaxGears { get; set; } = 6;

    public double IdleRpm { get; set; } = 1000;

    public double MaxRpm { get; set; } = 8000;
}
