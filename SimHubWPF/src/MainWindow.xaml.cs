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

        private readonly SettingsPanelModel settingsPanel;

        private MainMenuEntry settingsEntry;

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

            settingsPanel = new SettingsPanelModel(start);
            settingsPanel.MenuChanged += (s, e) => AddPluginScreens();
            BuildMenu();
            homePage.Update(PluginManager);
            ChangeGame(PluginManager.GameDescription, false);
            menu.SelectedItem = MenuEntries.FirstOrDefault(i => i.Key == start.Settings.LastTabShown) ?? MenuEntries.First();
        }

        /// <summary>
        /// Home first, then each started plugin with a settings screen shown in the main menu (by position), the
        /// settings panel, car settings and logging. Each entry's screen is made here: some plugins (the UDP relay)
        /// start their work and save through the screen they made.
        /// </summary>
        private void BuildMenu()
        {
            MenuEntries.Add(new MainMenuEntry("Home", "Home", homePage));
            settingsEntry = new MainMenuEntry("Settings", "Settings", new SettingsPanel { DataContext = settingsPanel });
            MenuEntries.Add(settingsEntry);
            MenuEntries.Add(new MainMenuEntry("CarSettings", "Car settings", carSettings));
            MenuEntries.Add(new MainMenuEntry("InputMapping", "Controls", new InputMappingList { DataContext = PluginManager.Settings.InputActionMapping }));
            MenuEntries.Add(new MainMenuEntry("EventMapping", "Events", new EventMappingList { DataContext = PluginManager.Settings.EventActionMapping }));
            MenuEntries.Add(new MainMenuEntry("Logging", "Logging", new Logging()));
            MenuEntries.Add(new MainMenuEntry("DeviceLogging", "Device logs", new LoggingListControl()));
            AddPluginScreens();
        }

        /// <summary>
        /// Places the screen of each started plugin that has none yet: a menu entry before the settings panel when
        /// the main menu shows the plugin, else, for a grouped settings plugin, a group of the settings panel.
        /// </summary>
        private void AddPluginScreens()
        {
            var placed = MenuEntries.Select(i => (IPlugin)i.Plugin).Concat(settingsPanel.GroupedSettings.Select(i => i.Plugin)).ToList();
            var menuPlugins = Model.GetMenuPlugins();
            foreach (var plugin in menuPlugins.Where(i => !placed.Contains(i)))
            {
                var title = (plugin as IWPFSettingsV2)?.LeftMenuTitle ?? PluginFinder.GetName(plugin);
                MenuEntries.Insert(MenuEntries.IndexOf(settingsEntry), new MainMenuEntry(plugin.GetType().FullName, title, plugin.GetWPFSettingsControl(PluginManager), plugin));
            }
            foreach (var plugin in PluginManager.GetPlugins<IWPFGroupedSettings>().Where(i => !placed.Contains(i) && !menuPlugins.Contains(i)))
            {
                settingsPanel.GroupedSettings.Add(new GroupedSettingsModel { Title = PluginFinder.GetTranslatableName(plugin), Control = plugin.GetWPFSettingsControl(PluginManager), Plugin = plugin });
            }
        }

        private void menu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (menu.SelectedItem is MainMenuEntry entry)
            {
                content.Content = entry.Screen;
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
        /// the banner then shows its setup status. A game whose reader isn't here is not made current: the
        /// current game stays.
        /// </summary>
        public void ChangeGame(SupportedGameManager game, bool activate = true)
        {
            if (game == null) return;
            changeGame.SetGame(game);
            changeGame.Visibility = Visibility.Visible;
            changeGame.SetStatus("Loading " + game.Name);
            Model.ReplayMode = ReplayModes.Live;
            if (activate) Model.Start.SetGame(game);
            if (PluginManager.GameDescription == game)
            {
                Model.CurrentGame = game;
                carSettings.DataContext = (PluginManager.GameManager as ICarManager)?.CarManager;
                homePage.gameList.UpdateGameStatus(game, PluginManager.GameManager);
            }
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
                // Going live first closes an open replay, so that the chosen one loads.
                Model.ReplayMode = ReplayModes.Live;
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

    /// <summary>An entry of the main window's left menu with its screen, made when the menu is built.</summary>
    public class MainMenuEntry
    {
        public MainMenuEntry(string key, string title, Control screen, IWPFSettings plugin = null)
        {
            Key = key;
            Title = title;
            Screen = screen;
            Plugin = plugin;
        }

        public string Key { get; }

        public string Title { get; }

        public IWPFSettings Plugin { get; }

        public Control Screen { get; }
    }
}
