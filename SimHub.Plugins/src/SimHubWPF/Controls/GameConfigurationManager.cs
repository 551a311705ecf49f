/*
 * Dialog for configuring telemetry for one supported game. It binds to a
 * `GameConfigurationManagerItemModel` that a timer refreshes every half second, so install status
 * and folder protection stay current while the dialog is open. The game manager is flagged as
 * being edited from construction until `Closed`, which also stops the timer and signals that the
 * configuration was applied. Button handlers write defaults or edit the redirect list directly on
 * the current reader, and the primary button runs the guided configuration and then refreshes the
 * model.
 */
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour GameConfigurationManager.xaml
    /// </summary>
    public partial class GameConfigurationManager : SHDialogContentBase
    {
        /// <summary>
        /// Created and started in the main constructor, and stopped in `Closed`.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.Model.Refresh();
        }

        /// <summary>
        /// Each restore handler copies the reader's default value back into its current setting;
        /// the bound controls update from the reader.
        /// </summary>
        void restoredefaults(object sender, RoutedEventArgs e) {
            this.Model.SupportedGameManager.CurrentReader.CurrentUdpPort = Model.SupportedGameManager.CurrentReader.DefaultUdpPort;
        }

        void restoredefaultsforward(object sender, RoutedEventArgs e)
        {
            this.Model.SupportedGameManager.CurrentReader.CurrentUdpForwardPort = Model.SupportedGameManager.CurrentReader.DefaultUdpForwardPort;
            // The forward address is reset to the loopback address alongside the default port.
            this.Model.SupportedGameManager.CurrentReader.CurrentUdpForwardIpAddress = IPAddress.Parse("127.0.0.1");
        }

        public GameConfigurationManagerItemModel Model { get; }
        public override string Title => WelraLix.SLoc.GetValue("GameConfigurationManager_Title", "Game Configuration");

        public GameConfigurationManager() {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the dialog with both dimensions resizable, starting at 1200 by 900.
        /// </summary>
        public async Task<System.Windows.Forms.DialogResult> ShowConfigurationDialogWindow(FrameworkElement elt) => await ShowDialogWindowAsync(
            elt,
            new WindowOptions { DialogOptions = DialogOptions.ResizableWidth | DialogOptions.ResizableHeight, WindowStartWidth = 1200, WindowStartHeight = 900 });

        /// <summary>
        /// Holds the game's own settings control, so the view can host it through binding; it
        /// defaults to null.
        /// </summary>
        public static readonly DependencyProperty SettingsEditorProperty = DependencyProperty.Register(
     "SettingsEditor", typeof(object),
     typeof(GameConfigurationManager), new PropertyMetadata(null)
 );

        public object SettingsEditor
        {
            get { return GetValue(SettingsEditorProperty); }
            set { SetValue(SettingsEditorProperty, value); }
        }

        public GameConfigurationManager(SupportedGameManager supportedGameManager, bool showCancel = false)
        {
            InitializeComponent();

            ShowOk = true;
            ShowCancel = showCancel;

            // Steam paths are refreshed before the model's first `Refresh`, which reads the
            // detected install path.
            SimHub.Plugins.Configuration.RefreshSteamPaths(true);

            Model = new GameConfigurationManagerItemModel
            {
                SupportedGameManager = supportedGameManager,
                ShowTelemetryUI = supportedGameManager.ShowTelemetryUI()
            };
            Model.Refresh();
            this.DataContext = Model;


            // Each game-specific tab is inserted at index 0, so the list is reversed first to keep
            // its order. For example, A,B,C are inserted as C, then B, then A, and end up as A,B,C
            // ahead of the tabs declared in XAML.
            foreach (var tab in supportedGameManager.GetConfigTabs().Reverse())
            {
                this.mainTabs.Items.Insert(0, tab);
            }
            // The settings editor is only shown for an active game with a running instance. If the
            // instance does not implement `IGameSettings`, the editor stays null.
            if (supportedGameManager.IsActive && supportedGameManager.Instance != null)
            {
                this.SettingsEditor = (supportedGameManager.Instance as IGameSettings)?.SettingsEditControl;
            }

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromSeconds(0.5);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Start();

            // Set last, after the model and the timer exist; `Closed` clears it again.
            supportedGameManager.IsEditing = true;
        }

        public event EventHandler<string> OK;

        public override void Closed()
        {
            dispatcherTimer.Stop();
            this.Model.SupportedGameManager.IsEditing = false;
            SimHub.Plugins.Configuration.OnGameConfigurationApplied();
        }

        private async void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            // Runs the confirm, configure and report sequence, then refreshes at once instead of
            // waiting for the next timer tick.
            await this.Model.InstallManager.ConfigureGameWithRights(this.Model.SupportedGameManager, this);
            Model.Refresh();
        }

        private void connectivityissues_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://github.com/fentero/SimHub/wiki/SimHub-Basics----Games-config-and-troubleshooting#games-troubleshooting");
            }
            catch
            {
                // noe issue for open an url if none opens
            }
        }

        private void openInstructions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // `FileInfo` turns a relative help path into a full path before the shell opens
                // it. Failures to launch are ignored, as they are for the troubleshooting link.
                System.Diagnostics.Process.Start(new FileInfo(this.Model.SupportedGameManager.CurrentReader.HelpPath).FullName);
            }
            catch
            {
                // noe issue for open an url if none opens
            }
        }

        private void addMoreRedirects(object sender, RoutedEventArgs e)
        {
            // New redirect entries start on the reader's default forward port.
            this.Model.SupportedGameManager.CurrentReader.GameSettings.AddictionnalUDPRedirects.Add(
                new AdditionnalRedirect { UDPForwardPort = Model.SupportedGameManager.CurrentReader.DefaultUdpForwardPort });
        }

        private void restoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's data context is the redirect row it belongs to, so only that
            // entry is reset or removed.
            var redirect = ((FrameworkElement)sender).DataContext as AdditionnalRedirect;

            redirect.UDPForwardPort = Model.SupportedGameManager.CurrentReader.DefaultUdpForwardPort;
            redirect.UDPForwardIpAddress = "127.0.0.1";
        }

        private void removeRedirect_Click(object sender, RoutedEventArgs e)
        {
            this.Model.SupportedGameManager.CurrentReader.GameSettings.AddictionnalUDPRedirects.Remove(
                ((FrameworkElement)sender).DataContext as AdditionnalRedirect);
        }

        internal void ShowLauncherSettings()
        {
            this.mainTabs.SelectedItem = this.tabLauncher;
        }

        void restoredefaultstargetip(object sender, RoutedEventArgs e)
        {
            this.Model.SupportedGameManager.CurrentReader.CurrentTargetIP = Model.SupportedGameManager.CurrentReader.DefaultTargetIP;
        }

        private async void folderProtection_Click(object sender, RoutedEventArgs e)
        {
            await RTFViewerDialog.ShowHelp(this, "help\\WindowsFolderProtection.rtf");
        }
    }
}
