// Written for SimHub.Plugins: the game manager of a custom game; no file declared it.
using GameReaderCommon;

namespace SimHub.Plugins.CustomGames;

/// <summary>
/// Game manager of a custom game: its telemetry is made from the controller by an InputsToTelemetryWorker over the
/// game's InputsToTelemetrySettings. It runs while the game's process is detected or while ActivateTest is set.
/// </summary>
public class ControllerGameManager : SimpleGameManagerBase<InputsToTelemetryResult, InputsToTelemetryWorker>
{
    public ControllerGameManager(CustomSupportedGameManagerSettings settings)
    {
        datareader = new InputsToTelemetryWorker(settings.InputsToTelemetrySettings);
    }

    /// <summary>
    /// Makes telemetry without the game running, to try the settings.
    /// </summary>
    public bool ActivateTest { get; set; }

    public override bool IsCustomGame => true;

    public override void Exit()
    {
        datareader.Dispose();
    }

    public override InputsToTelemetryResult GetDataSample() => new InputsToTelemetryResult();

    public override bool IsGameInRace() => true;

    protected override InputsToTelemetryResult GetNewRawData() => datareader.GetResult();

    protected override bool IsGameInMenus() => false;

    protected override bool IsGamePaused() => false;

    protected override bool IsGameRunning() => ActivateTest || GameProcessDetected;

    protected override void PreParseData()
    {
    }

    [NotAvailable]
    protected override double GD_OrientationYaw() => 0;

    [NotAvailable]
    protected override double GD_OrientationPitch() => 0;

    [NotAvailable]
    protected override double GD_OrientationRoll() => 0;

    protected override double GD_Throttle() => NewData.Raw.Throttle;

    protected override double GD_Brake() => NewData.Raw.Brake;

    protected override double GD_Clutch() => NewData.Raw.Clutch;

    protected override double GD_Rpms() => NewData.Raw.Rpms;

    protected override double GD_MaxRpm() => NewData.Raw.MaxRpm;

    protected override int GD_MaxGears() => NewData.Raw.MaxGears;

    protected override string GD_Gear() => NewData.Raw.Gear switch
    {
        0 => "N",
        -1 => "R",
        var g => g.ToString()
    };
}
