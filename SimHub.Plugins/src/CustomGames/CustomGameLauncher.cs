// Written for SimHub.Plugins: starts a custom game; no file declared it.
using GameReaderCommon.Launcher;
using System.Diagnostics;
using System.Windows.Controls;

namespace SimHub.Plugins.CustomGames;

/// <summary>
/// Starts a custom game's executable (StartPath) with its arguments and working directory; the paths are kept in the
/// game's settings, so the launcher has no settings of its own.
/// </summary>
public class CustomGameLauncher : ILauncher
{
    private readonly CustomSupportedGameManagerSettings settings;

    public CustomGameLauncher(CustomSupportedGameManagerSettings settings)
    {
        this.settings = settings;
    }

    public UserControl EditControl => new UI.CustomGameLauncherControl { Settings = settings };

    public void SetLauncherInfos(ILauncherInfos infos)
    {
    }

    public void LoadSettings(string settings)
    {
    }

    public string GetSettings() => null;

    public bool Launch()
    {
        if (string.IsNullOrWhiteSpace(settings.StartPath))
            return false;
        Process.Start(new ProcessStartInfo(settings.StartPath, settings.Arguments ?? "")
        {
            WorkingDirectory = settings.WorkingDirectory ?? "",
            UseShellExecute = true
        });
        return true;
    }
}
