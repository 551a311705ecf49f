/*
 * Hosts a dialog for viewing and changing a game's telemetry setup. The constructor that takes a
 * SupportedGameManager wraps it in a GameConfigurationManagerItemModel, binds that model as the
 * DataContext, and refreshes it every half second on a DispatcherTimer until Closed stops the
 * timer. The button handlers write straight into the current reader's settings: they reset the UDP
 * port, target IP and forward endpoint, add or remove extra UDP redirect rows, and start automatic
 * setup through InstallManager. UDPRedirect is a row control that only re-raises its two button
 * clicks as events.
 */
using GameReaderCommon;
using MahApps.Metro.SimpleChildWindow;
using SimHub.Plugins;
using static SimHub.Plugins.Configuration;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.IO;
using System.Net;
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
        public GameConfigurationManagerItemModel Model { get; }

        /// <summary>
        /// Creates no model and no timer, while the handlers below and Closed expect the
        /// constructor that takes a manager.
        /// </summary>
        public GameConfigurationManager()
        {
            InitializeComponent();
        }

        public GameConfigurationManager(SupportedGameManager supportedGameManager)
        {
            InitializeComponent();
            ShowOk = true;

            // Steam paths are refreshed before the model is built and given its first Refresh.
            SimHub.Plugins.Configuration.RefreshSteamPaths(true);

            Model = new GameConfigurationManagerItemModel()
            {
                SupportedGameManager = supportedGameManager
            };

            // The first refresh runs at once, so bindings show current state before the first
            // timer tick half a second later.
            Model.Refresh();
            DataContext = Model;

            // A DispatcherTimer created here ticks on the UI thread, so Refresh can update the
            // bound model directly.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromSeconds(.5);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Start();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            Model.Refresh();
        }

        public event EventHandler<string> OK;

        public override string Title
        {
            get
            {
                return WelraLix.SLoc.GetValue ("GameConfigurationManager_Title", "Game Configuration");
            }
        }

        DispatcherTimer dispatcherTimer;        

        public override void Closed()
        {
            // This is the only place the timer is stopped, so without it Refresh would keep firing
            // after the dialog closes.
            dispatcherTimer.Stop();
        }


        private async void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            // The shared flow asks for confirmation, configures the game and reports the result;
            // refreshing afterwards shows the new status without waiting for the next tick.
            await InstallManager.ConfigureGameWithRights(Model.InstallManager,Model.SupportedGameManager, this);
            Model.Refresh();
        }

        private void restoredefaults(object sender, RoutedEventArgs e) {
            Model.SupportedGameManager.CurrentReader.CurrentUdpPort = Model.SupportedGameManager.CurrentReader.DefaultUdpPort;
        }
        private void restoredefaultstargetip(object sender, RoutedEventArgs e) {
            Model.SupportedGameManager.CurrentReader.CurrentTargetIP = Model.SupportedGameManager.CurrentReader.DefaultTargetIP;
        }
        private void restoredefaultsforward(object sender, RoutedEventArgs e) {
            Model.SupportedGameManager.CurrentReader.CurrentUdpForwardPort = Model.SupportedGameManager.CurrentReader.DefaultUdpForwardPort;
            // The forward address is reset to the local loopback address, not to a reader default.
            Model.SupportedGameManager.CurrentReader.CurrentUdpForwardIpAddress = IPAddress.Parse("127.0.0.1");
        }

        private void connectivityissues_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the troubleshooting page with the default handler; any launch failure is
                // swallowed so the dialog stays open.
                System.Diagnostics.Process.Start("https://github.com/fentero/SimHub/wiki/SimHub-Basics----Games-config-and-troubleshooting#games-troubleshooting");
            }
            catch { }
        }

        private void openInstructions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // FileInfo.FullName resolves a relative HelpPath against the process's current
                // directory before it is opened.
                System.Diagnostics.Process.Start(new FileInfo(Model.SupportedGameManager.CurrentReader.HelpPath).FullName);
            }
            catch { }
        }

        private void addMoreRedirects(object sender, RoutedEventArgs e) {
            // A new redirect row starts with the reader's default forward port.
            Model.SupportedGameManager.CurrentReader.GameSettings.AddictionnalUDPRedirects.Add(new AdditionnalRedirect() {
                UDPForwardPort = Model.SupportedGameManager.CurrentReader.DefaultUdpForwardPort
            });
        }

        private void restoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Each row's DataContext is the AdditionnalRedirect item it displays, so the clicked
            // element identifies which redirect to reset.
            var reader = (sender as FrameworkElement).DataContext as AdditionnalRedirect;
            
            reader.UDPForwardPort = Model.SupportedGameManager.CurrentReader.DefaultUdpForwardPort;
            reader.UDPForwardIpAddress = IPAddress.Parse("127.0.0.1");
        }

        private void removeRedirect_Click(object sender, RoutedEventArgs e)
        {
            var reader = (sender as FrameworkElement).DataContext as AdditionnalRedirect;
            // Removal is by reference, so only the exact item bound to the clicked row is dropped.
            Model.SupportedGameManager.CurrentReader.GameSettings.AddictionnalUDPRedirects.Remove(reader);
        }

        internal void ShowLauncherSettings()
        {
            // mainTabs and tabLauncher come from the XAML; callers use this to open the dialog on
            // the launcher tab.
            mainTabs.SelectedItem = tabLauncher;
        }

        private async void folderProtection_Click(object sender, RoutedEventArgs e)
        {
            await RTFViewerDialog.ShowHelp(this, "help\\WindowsFolderProtection.rtf");
        }
    }

    public partial class UDPRedirect : UserControl
    {
        /// <summary>
        /// Both events are raised with this control as sender and pass on the original
        /// RoutedEventArgs.
        /// </summary>
        public event EventHandler<RoutedEventArgs> RemoveClicked;
        public event EventHandler<RoutedEventArgs> RestoreDefaults;

        public UDPRedirect()
        {
            InitializeComponent();
        }

        private void restoredefaultsforward(object sender, RoutedEventArgs e)
        {
            RestoreDefaults?.Invoke(this, e);
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            RemoveClicked?.Invoke(this, e);
        }
    }
}
