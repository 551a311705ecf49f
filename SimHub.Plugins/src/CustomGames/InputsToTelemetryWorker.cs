// Written for SimHub.Plugins: turns the controller into a custom game's telemetry; no file declared it.
using System;

namespace SimHub.Plugins.CustomGames;

/// <summary>
/// Reads the pedal properties and counts the gear inputs of the running PluginManager, per InputsToTelemetrySettings.
/// </summary>
public class InputsToTelemetryWorker : IDisposable
{
    private readonly InputsToTelemetrySettings settings;
    private readonly PluginManager pluginManager;
    private readonly object sync = new object();
    private int gear;
    private int pulses;

    public InputsToTelemetryWorker(InputsToTelemetrySettings settings)
    {
        this.settings = settings;
        pluginManager = PluginManager.GetInstance();
        // Without a PluginManager no gear inputs are counted and every pedal reads 0.
        if (pluginManager != null)
            pluginManager.InputTriggered += PluginManager_InputTriggered;
    }

    private bool PluginManager_InputTriggered(string input, PressType pressType)
    {
        // Only presses count; releases and other press types are ignored.
        if (pressType != PressType.Down)
            return false;
        var step = string.Equals(input, settings.GearUpInput, StringComparison.OrdinalIgnoreCase) ? 1
            : string.Equals(input, settings.GearDownInput, StringComparison.OrdinalIgnoreCase) ? -1 : 0;
        if (step != 0)
        {
            lock (sync)
            {
                // Gear stays within -1..MaxGears: with MaxGears 6, a gear-up at 6 keeps 6.
                gear = Math.Max(-1, Math.Min(settings.MaxGears, gear + step));
                // Counted on every press, even when the clamp left the gear unchanged.
                pulses++;
            }
        }
        return false;
    }

    private double ReadPedal(string property)
    {
        // Equal InputMin and InputMax would divide by zero.
        if (string.IsNullOrWhiteSpace(property) || pluginManager == null || settings.InputMax == settings.InputMin)
            return 0;
        var value = pluginManager.GetPropertyValue(property);
        if (value == null)
            return 0;
        // With InputMin 0, InputMax 1000 and a value of 250, ratio is 0.25, returned as 25; values
        // outside the range clamp to 0 or 100.
        var ratio = (Convert.ToDouble(value) - settings.InputMin) / (settings.InputMax - settings.InputMin);
        return Math.Max(0, Math.Min(1, ratio)) * 100;
    }

    /// <summary>
    /// The current telemetry; the gear shifts counted are handed out once.
    /// </summary>
    public InputsToTelemetryResult GetResult()
    {
        var result = new InputsToTelemetryResult
        {
            Throttle = ReadPedal(settings.ThrottleProperty),
            Brake = ReadPedal(settings.BrakeProperty),
            Clutch = ReadPedal(settings.ClutchProperty),
            MaxRpm = settings.MaxRpm,
            MaxGears = settings.MaxGears
        };
        // Idle 800, max 8000, throttle 50 gives 800 + 7200 * 0.5 = 4400.
        result.Rpms = settings.IdleRpm + (settings.MaxRpm - settings.IdleRpm) * result.Throttle / 100;
        lock (sync)
        {
            result.Gear = gear;
            result.GearPulses = pulses;
            // Read and reset under one lock, so a press arriving in between is not lost.
            pulses = 0;
        }
        return result;
    }

    public void Dispose()
    {
        if (pluginManager != null)
            pluginManager.InputTriggered -= PluginManager_InputTriggered;
    }
}
