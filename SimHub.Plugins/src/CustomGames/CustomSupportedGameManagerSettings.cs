using Newtonsoft.Json;

namespace SimHub.Plugins.CustomGames;

/// <summary>
/// This is the object that contains all the game configuration
/// </summary>
[PropertyChanged.AddINotifyPropertyChangedInterface]
public class CustomSupportedGameManagerSettings
{
    /// <summary>
    /// Settings and manager refer to each other; this overload is for code that builds settings for
    /// an existing manager.
    /// </summary>
    public CustomSupportedGameManagerSettings(CustomSupportedGameManager customSupportedGameManager)
    {
        CustomSupportedGameManager = customSupportedGameManager;
    }

    /// <summary>
    /// Used by Json.NET; the manager back-reference stays null until the manager constructor sets
    /// it.
    /// </summary>
    [JsonConstructor]
    public CustomSupportedGameManagerSettings()
    {
    }

    /// <summary>
    /// Not serialized, which keeps the settings-manager cycle out of the JSON.
    /// </summary>
    [JsonIgnore]
    public CustomSupportedGameManager CustomSupportedGameManager { get; internal set; }

    /// <summary>
    /// Telemetry generation settings
    /// </summary>
    public InputsToTelemetrySettings InputsToTelemetrySettings { get; internal set; } = new();

    /// <summary>
    /// Human readable name of the game
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The internal code of the custom game, must be unique, has the prefix "Custom_" and should not be changed
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Path to the started executable game
    /// </summary>
    public string StartPath { get; set; }

    /// <summary>
    /// Arguments that need to be set to start the game
    /// </summary>
    public string Arguments { get; set; }


    /// <summary>
    /// Option, can be left empty
    /// Working directory for the game executable
    /// </summary>
    public string WorkingDirectory { get; set; }


    /// <summary>
    /// If set, this custom supported game may be switched to automatically when detected
    /// </summary>
    public bool UseAutomaticDetection { get; set; }

    /// <summary>
    /// If set to true, the game is activated by detecting its process
    /// </summary>
    public bool UseProcessDetectionToActivateGame { get; set; }

    /// <summary>
    /// The process names that hold the game process(es) to detect
    /// names should be separated by a ";"
    /// </summary>
    public string ProcessNames { get; set; }
}
