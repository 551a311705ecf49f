using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Interop;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;
using SimHub.Plugins.UI;
using SimHubWPF.Controls;
using SimHubWPF.Controls.DeviceLogging;

namespace SimHubWPF
{
    /// <summary>
    /// The main window: the game banner and the left menu (home, each plugin's settings screen, car settings,
    /// logging) over the screen of the chosen entry; the game change overlay and the kiosk lock overlay on top.
    /// </summary>
    public partial class MainWindow : SHMetroWindow, IMainWindow
    {
        /// <summary>The program's one PluginManager, as the controls reach it.</summary>
        public static PluginManager PluginManager { get; private set; }

        public MainModel Model { get; }

        public ObservableCollection<MainMenuEntry> MenuEntries { get; } = new ObservableCollection<MainMenuEntry>();

        private readonly HomePageWidgets homePage;

        private readonly CarSettings carSettings = new CarSettings();

        public MainWindow(ProgramStart start)
        {
            PluginManager = start.PluginManager;
            Model = new MainModel(start);
            InitializeComponent();
            DataContext = this;

            PluginManager.PluginUIRequested += (s, plugin) => Dispatcher.Invoke(() => ShowPlugin(plugin));
            PluginManager.ApplicationExitRequested += (s, restart) => Dispatcher.Invoke(() => ExitApplication(restart));
            PluginManager.GameStartRequested += (s, e) => Dispatcher.Invoke(() => Model.CurrentGame?.Launcher?.Launch());

            homePage = new HomePageWidgets { MainModel = Model };
            homePage.ChangeGame += (s, game) => ChangeGame(game);
            homePage.ApplyGameSettings += (s, game) => ChangeGame(game);

            BuildMenu(start);
            homePage.Update(PluginManager);
            ChangeGame(PluginManager.GameDescription, false);
            menu.SelectedItem = MenuEntries.FirstOrDefault(i => i.Key == start.Settings.LastTabShown) ?? MenuEntries.First();
        }

        /// <summary>Home first, then each started plugin with a settings screen shown in the main menu (by position), car settings and logging.</summary>
        private void BuildMenu(ProgramStart start)
        {
            MenuEntries.Add(new MainMenuEntry("Home", "Home", () => homePage));
            var plugins = PluginManager.GetPlugins<IWPFSettings>()
                .Select(p => new { Plugin = p, Activation = start.PluginActivations.FirstOrDefault(a => a.ClassName == p.GetType().FullName) })
                .Where(i => i.Activation == null || (i.Activation.ShowInMainMenu ?? i.Activation.ShowInMainMenuDefault) || i.Plugin is IMainMenu)
                .OrderBy(i => (i.Plugin as IMainMenu)?.Priority ?? int.MaxValue)
                .ThenBy(i => i.Activation?.ShowInMainMenuPosition ?? 0);
            foreach (var i in plugins)
            {
                var plugin = i.Plugin;
                var title = (plugin as IWPFSettingsV2)?.LeftMenuTitle ?? PluginFinder.GetName(plugin);
                MenuEntries.Add(new MainMenuEntry(plugin.GetType().FullName, title, () => plugin.GetWPFSettingsControl(PluginManager), plugin));
            }
            MenuEntries.Add(new MainMenuEntry("CarSettings", "Car settings", () => carSettings));
            MenuEntries.Add(new MainMenuEntry("InputMapping", "Controls", () => new InputMappingList { DataContext = PluginManager.Settings.InputActionMapping }));
            MenuEntries.Add(new MainMenuEntry("EventMapping", "Events", () => new EventMappingList { DataContext = PluginManager.Settings.EventActionMapping }));
            MenuEntries.Add(new MainMenuEntry("Logging", "Logging", () => new Logging()));
            MenuEntries.Add(new MainMenuEntry("DeviceLogging", "Device logs", () => new LoggingListControl()));
        }

        private void menu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (menu.SelectedItem is MainMenuEntry entry)
            {
                content.Content = entry.GetScreen();
                Model.Start.Settings.LastTabShown = entry.Key;
            }
        }

        /// <summary>Shows the screen of a plugin (PluginUIRequested), bringing the window up.</summary>
        public void ShowPlugin(IPlugin plugin)
        {
            Restore();
            menu.SelectedItem = MenuEntries.FirstOrDefault(i => i.Plugin == plugin);
        }

        /// <summary>
        /// Makes a game current: the ChangeGame overlay shows the game while PluginManager stops the previous
        /// game's reader and starts this one's (unless activate is false: the start made it current already);
        /// the banner then shows its setup status.
        /// </summary>
        public void ChangeGame(SupportedGameManager game, bool activate = true)
        {
            if (game == null) return;
            changeGame.SetGame(game);
            changeGame.Visibility = Visibility.Visible;
            changeGame.SetStatus("Loading " + game.Name);
            Model.ReplayMode = ReplayModes.Live;
            if (activate) Model.Start.SetGame(game);
            Model.CurrentGame = game;
            carSettings.DataContext = (PluginManager.GameManager as ICarManager)?.CarManager;
            homePage.gameList.UpdateGameStatus(game, PluginManager.GameManager);
            changeGame.Visibility = Visibility.Collapsed;
        }

        public void ShowGameSettings_Click(object sender, RoutedEventArgs e)
        {
            homePage.gameList.btnConfigureGames_Click(sender, e);
        }

        /// <summary>Starts recording the current game after the record settings are confirmed; a second click stops it.</summary>
        private async void Record_Click(object sender, RoutedEventArgs e)
        {
            if (Model.ReplayMode == ReplayModes.Record)
            {
                Model.ReplayMode = ReplayModes.Live;
            }
            else if (await new RecordSettings().ShowDialogWindowAsync(this) == System.Windows.Forms.DialogResult.OK)
            {
                Model.ReplayMode = ReplayModes.Record;
            }
        }

        /// <summary>Lists the current game's replays; the one played is read by the game's manager and steered by the replay window.</summary>
        private async void Replays_Click(object sender, RoutedEventArgs e)
        {
            var replays = new ReplayManager(PluginManager.GameManager.GetReplays());
            replays.OK += (s, file) =>
            {
                PluginManager.GameManager.RequestedReplay = file;
                Model.ReplayMode = ReplayModes.Replay;
                new ReplayControls { DataContext = PluginManager.GameManager.GetReplayStatus(), Owner = this }.Show();
            };
            await replays.ShowDialogWindowAsync(this);
        }

        /// <summary>Lets the user choose the games shown in the game list.</summary>
        private async void GameList_Click(object sender, RoutedEventArgs e)
        {
            await new GameListSetupDialog { MainModel = Model }.ShowDialogWindowAsync(this);
            Model.RefreshShownGames();
        }

        public void ShowCarSettings()
        {
            Restore();
            menu.SelectedItem = MenuEntries.FirstOrDefault(i => i.Key == "CarSettings") ?? menu.SelectedItem;
        }

        /// <summary>Shows the Arduino setup, the screen of the serial dash plugin when it runs.</summary>
        public void ShowArduinoSetup()
        {
            Restore();
            menu.SelectedItem = MenuEntries.FirstOrDefault(i => i.Plugin?.GetType().Name == "SerialDashPlugin") ?? menu.SelectedItem;
        }

        public void Restore()
        {
            Show();
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
        }

        private void ExitApplication(bool restart)
        {
            Close();
            if (restart)
            {
                System.Diagnostics.Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location);
            }
        }

        private static readonly Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("6FE69556-704A-47A0-8F24-C28D936FDA47");
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;

        [DllImport("user32.dll")]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid powerSettingGuid, int flags);

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public uint Data;
        }

        /// <summary>Asks Windows for the display's power notices (off, on, dimmed), handled in WndProc.</summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = (HwndSource)PresentationSource.FromVisual(this);
            var guid = GUID_CONSOLE_DISPLAY_STATE;
            RegisterPowerSettingNotification(source.Handle, ref guid, 0);
            source.AddHook(WndProc);
        }

        /// <summary>Passes the display state to PluginManager: off (0) is false, on (1) and dimmed (2) are true.</summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_POWERBROADCAST && wParam.ToInt32() == PBT_POWERSETTINGCHANGE)
            {
                var setting = Marshal.PtrToStructure<POWERBROADCAST_SETTING>(lParam);
                if (setting.PowerSetting == GUID_CONSOLE_DISPLAY_STATE)
                {
                    PluginManager.SetMonitorPowerStatus(setting.Data != 0);
                }
            }
            return IntPtr.Zero;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                Model.Start.End();
            }
        }
    }

    /// <summary>An entry of the main window's left menu; its screen is created the first time it is shown.</summary>
    public class MainMenuEntry
    {
        private readonly Func<Control> screenFactory;
        private Control screen;

        public MainMenuEntry(string key, string title, Func<Control> screenFactory, IWPFSettings plugin = null)
        {
            Key = key;
            Title = title;
            this.screenFactory = screenFactory;
            Plugin = plugin;
        }

        public string Key { get; }

        public string Title { get; }

        public IWPFSettings Plugin { get; }

        public Control GetScreen() => screen ?? (screen = screenFactory());
    }
}
