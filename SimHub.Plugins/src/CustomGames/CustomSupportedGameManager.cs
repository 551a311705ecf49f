/*
 * Represents one user-defined game whose code, name and process names are read from and written to
 * a CustomSupportedGameManagerSettings object, so edits persist with those settings. The game
 * offers a single "Joystick" reader, and every reader it creates is a ControllerGameManager built
 * over the same settings; ActivateTest passes through to whichever such instance is running.
 * LoadCustomGames turns the saved JSON list into managers. CreateLauncher, the two configuration
 * tabs and the telemetry dialog all work on that shared settings object. A custom logo is read
 * from the game's plugin data folder and handed out as a copy in a temp folder.
 */
using GameReaderCommon;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TaltaZa;

namespace SimHub.Plugins.CustomGames;

public class CustomSupportedGameManager : SupportedGameManager
{
    public CustomSupportedGameManager()
    {
        // The settings object must exist before Code and Name are assigned, because both setters
        // write into it.
        CustomSupportedGameManagerSettings = new CustomSupportedGameManagerSettings(this);
        // Code is set before InitReaders runs, because the reader's SubCode is built from it.
        Code = "Custom_" + Guid.NewGuid();
        Name = "Custom game";
        GameFeatures = GameFeatures.Racing;
        InitReaders();
    }

    public override bool IsShortcutOnly => true;

    public override bool AutomaticSwitchingAllowed => CustomSupportedGameManagerSettings.UseAutomaticDetection;

    /// <summary>
    /// Used when loading saved games: code and name come from the settings as stored, so no new
    /// Guid is made.
    /// </summary>
    public CustomSupportedGameManager(CustomSupportedGameManagerSettings settings)
    {
        settings.CustomSupportedGameManager = this;
        CustomSupportedGameManagerSettings = settings;
        InitReaders();
    }

    /// <summary>
    /// The reader argument is not used; each call returns a new ControllerGameManager over this
    /// game's settings.
    /// </summary>
    public override IGameManager CreateReader(SupportedGameManagerGameReader reader)
    {
        return new ControllerGameManager(CustomSupportedGameManagerSettings);
    }

    void InitReaders()
    {
        CustomSupportedGameManagerSettings.CustomSupportedGameManager = this;
        Readers = [
            new SupportedGameManagerGameReader()
            {
                ReaderName = "Joystick",
                SubCode =  Code + "Joystick",
                TypeFactory = () => typeof(ControllerGameManager),
                Comments = "This game is a custom game, you can configure joystick telemetry emulation in the game configuration, click on 'Activate' to start telemetry generation."
            }
        ];
    }

    public override bool ShowTelemetryUI()
    {
        return false;
    }

    /// <summary>
    /// The tabs are lazy, so each enumeration builds fresh controls bound to this manager.
    /// </summary>
    public override IEnumerable<SHTabItem> GetConfigTabs()
    {
        yield return new SHTabItem()
        {
            Header = "Configuration",
            Content = new UI.CustomSupportedGameManagerConfigurationUI()
            {
                Manager = this
            }
        };
        yield return new SHTabItem()
        {
            Header = "Controller to telemetry",
            Content = new UI.GameInputToTelemetrySettings()
            {
                CustomSupportedGameManager = this
            }
        };
    }

    public override IGameManager Instance => base.Instance;

    /// <summary>
    /// Null when nothing is running or the running instance is not a ControllerGameManager.
    /// </summary>
    public ControllerGameManager ControllerGameManagerInstance => Instance as ControllerGameManager ;

    public override string Code
    {
        get => CustomSupportedGameManagerSettings.Code;
        set => CustomSupportedGameManagerSettings.Code = value;
    }

    public override string Name
    {
        get => CustomSupportedGameManagerSettings.Name;
        set => CustomSupportedGameManagerSettings.Name = value;
    }

    /// <summary>
    /// For example, "game.exe; ;launcher.exe" splits into "game.exe", " " and "launcher.exe";
    /// trimming turns the middle entry into "", which is then dropped, giving two names. A null
    /// setting gives an empty array.
    /// </summary>
    public override string[] ProcessNames => 
        (CustomSupportedGameManagerSettings.ProcessNames ?? "").Split([";"], StringSplitOptions.RemoveEmptyEntries)
        .Select(i =>i.Trim()).Where(i=>!string.IsNullOrWhiteSpace(i)).ToArray();

    /// <summary>
    /// Clearing the cached path makes the next LogoPath read copy the current logo file again.
    /// </summary>
    public void RefreshPicture()
    {
        tmpLogoPath = null;
        RaisePropertyChanged(this, nameof(LogoPath));
        RaisePropertyChanged(this, nameof(Thumbnail));
    }

    /// <summary>
    /// The value lives only in the running ControllerGameManager, so with no instance the getter
    /// stays false and setting it has no lasting effect.
    /// </summary>
    public bool ActivateTest
    {
        get => ControllerGameManagerInstance?.ActivateTest ?? false;
        set
        {
            if (ActivateTest == value)
                return;
            if (ControllerGameManagerInstance is { } y)
                y.ActivateTest = value;
            RaisePropertyChanged(this, nameof(ActivateTest));
        }
    }

    private string tmpLogoPath;


    public override string LogoPath
    {
        get
        {
            var v = GetVirtualLogoPath();
            if (System.IO.File.Exists(v))
            {
                // The copy is made once per cached path and reused until RefreshPicture clears it;
                // the temp path is relative to the current directory.
                if (tmpLogoPath == null)
                {
                    tmpLogoPath = @"temp\" + Guid.NewGuid();
                    System.IO.File.Copy(v, tmpLogoPath);
                }
                return System.IO.Path.GetFullPath(tmpLogoPath);
            }
            return base.LogoPath;
        }
    }

    public string GetVirtualLogoPath()
    {
        return @"PluginsData\" + Code + @"\Logo.png";
    }

    public CustomSupportedGameManagerSettings CustomSupportedGameManagerSettings { get; }

    /// <summary>
    /// A missing or null file gives an empty sequence, and any exception while reading gives an
    /// empty list. The managers themselves are built only when the result is enumerated.
    /// </summary>
    public static IEnumerable<SupportedGameManager> LoadCustomGames()
    {
        try
        {
            return (@"PluginsData\CustomGames.json".FromJsonFile<List<CustomSupportedGameManagerSettings>>() ??
                    [])
                .Select(x => new CustomSupportedGameManager(x));
        }
        catch
        {
            return new List<SupportedGameManager>();
        }
    }

    public override GameReaderCommon.Launcher.ILauncher CreateLauncher()
    {
        var l = new CustomGameLauncher(CustomSupportedGameManagerSettings);
        l.SetLauncherInfos(this);
        l.LoadSettings(GameSettings.LauncherSetting);
        return l;
    }
    /// <summary>
    /// Opens the joystick-to-telemetry dialog at 1200 by 1000, resizable and not closed by Escape,
    /// and completes when it is closed.
    /// </summary>
    internal async Task EditTelemetry(FrameworkElement owner)
    {
        var w = new UI.GameInputToTelemetrySettingsDialog(this);
        await w.ShowDialogWindowAsync(owner, new SHDialogContentBase.WindowOptions()
        {
            DialogOptions = DialogOptions.AutoLimitHeight | DialogOptions.Resizable | DialogOptions.DoNotCloseOnEscape,
            WindowStartHeight = 1000d,
            WindowStartWidth = 1200d
        });
    }
}
