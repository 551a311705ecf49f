// Written for SimHub.Plugins: one reading of InputsToTelemetryWorker; no file declared it.
namespace SimHub.Plugins.CustomGames;

/// <summary>
/// The telemetry made from the controller at one moment. Pedals are in percent, gear 0 is neutral.
/// </summary>
public class InputsToTelemetryResult
{
    public double Throttle { get; set; }

    public double Brake { get; set; }

    public double Clutch { get; set; }

    public int Gear { get; set; }

    /// <summary>
    /// Gear shifts since the previous reading.
    /// </summary>
    public int GearPulses { get; set; }

    public double Rpms { get; set; }

    public double MaxRpm { get; set; }

    public int MaxGears { get; set; }
}
