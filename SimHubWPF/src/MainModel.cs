using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GameReaderCommon;
using GamePipeLib.Model.Steam;
using PropertyChanged;
using SimHub.Plugins;

namespace SimHubWPF
{
    /// <summary>
    /// The main window's model: the one PluginManager, the game list and the current game, the replay mode,
    /// the header options and the kiosk lock that the main window's controls bind to.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class MainModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public MainModel(ProgramStart start)
        {
            Start = start;
            SupportedGames = new ObservableCollection<SupportedGameManager>(Configuration.Games);
            RefreshShownGames();
        }

        public ProgramStart Start { get; }

        public PluginManager PluginManager => Start.PluginManager;

        /// <summary>Every registered game, in the order GameRegistry added them.</summary>
        public ObservableCollection<SupportedGameManager> SupportedGames { get; }

        /// <summary>The games the user keeps shown in the game list, by name.</summary>
        public ObservableCollection<SupportedGameManager> ShownGames { get; } = new ObservableCollection<SupportedGameManager>();

        public SupportedGameManager CurrentGame { get; set; }

        public GameInstallStatus GameSetupStatus { get; set; }

        public bool ShowUdpActivityInHeader { get; set; }

        public ReplayModes ReplayMode { get; set; }

        /// <summary>Called by Fody when ReplayMode changes: the current game's manager goes live, records or replays.</summary>
        private void OnReplayModeChanged()
        {
            if (PluginManager.GameManager != null)
            {
                PluginManager.GameManager.ReplayMode = ReplayMode;
            }
        }

        public bool IsKioskLockActive { get; private set; }

        public void RefreshShownGames()
        {
            ShownGames.Clear();
            foreach (var game in SupportedGames.Where(i => i.IsShown).OrderBy(i => i.Name))
            {
                ShownGames.Add(game);
            }
        }

        /// <summary>
        /// Shows the games found on this machine: those whose install folder was detected or that the Steam library holds.
        /// </summary>
        public void AutoDetectGames()
        {
            foreach (var game in SupportedGames)
            {
                if (!string.IsNullOrEmpty(game.DetectedInstallPath) || (!string.IsNullOrEmpty(game.SteamId) && SteamRoot.Instance.GetGame(game.SteamId) != null))
                {
                    game.IsShown = true;
                }
            }
            RefreshShownGames();
        }

        /// <summary>
        /// The started plugins with a settings screen that the main menu shows, by priority then position:
        /// those the user keeps shown (ShowInMainMenu, by default when it can be toggled).
        /// </summary>
        public List<IWPFSettings> GetMenuPlugins()
        {
            return PluginManager.GetPlugins<IWPFSettings>()
                .Select(p => new { Plugin = p, Activation = Start.PluginActivations.FirstOrDefault(a => a.ClassName == p.GetType().FullName) })
                .Where(i => i.Activation == null || (i.Activation.ShowInMainMenu ?? i.Activation.CanToggleMainMenu))
                .OrderBy(i => (i.Plugin as IMainMenu)?.Priority ?? int.MaxValue)
                .ThenBy(i => i.Activation?.ShowInMainMenuPosition ?? 0)
                .Select(i => i.Plugin)
                .ToList();
        }

        /// <summary>Locks the window behind the kiosk overlay; with no kiosk password set, the overlay's unlock leaves it without one.</summary>
        public void LockKiosk()
        {
            IsKioskLockActive = true;
        }

        public bool UnlockKiosk(string password)
        {
            if (IsKioskLockActive && password == (Start.Settings.KioskPassword ?? ""))
            {
                IsKioskLockActive = false;
                return true;
            }
            return false;
        }
    }
}
