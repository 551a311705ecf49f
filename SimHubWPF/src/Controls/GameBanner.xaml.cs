/*
 * Shows the current game's telemetry setup state as a banner and reacts to the user's setup
 * actions. UpdateGameStatus rebuilds the game's install manager, works out a GameInstallStatus and
 * passes it to SetGameStatus, which switches the banner panels and writes the status back into
 * Model. The click handlers run automatic configuration, open help files, record dismissals in the
 * reader's game settings and then hide the matching panel. Game switching and settings changes are
 * not handled here; they are raised as ChangeGame and ApplyGameSettings for the host. Most
 * handlers dereference Model.CurrentGame, so Model must be assigned before the banner is used.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;

using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;


namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour GameBanner.xaml
    /// </summary>
    public partial class GameBanner : UserControl
    {
        /// <summary>
        /// Bindable Model holding the current game and the plugin manager; it defaults to null
        /// until the host assigns it.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MainModel), typeof(GameBanner), new PropertyMetadata(null));

        public MainModel Model
        {
            get { return (MainModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public GameBanner()
        {
            InitializeComponent();
        }
        /// <summary>
        /// NotConfigured shows the automatic, instructions and ignore buttons, and
        /// PluginNotInstalled shows only the install-components button. Any other status, including
        /// Unsupported and UserDismissedAutomaticConfigure, collapses both the not-configured panel
        /// and the manual-configure panel.
        /// </summary>
        public void SetGameStatus(GameInstallStatus status, string gameName)
        {
           
            if (status == GameInstallStatus.NotConfigured)
            {
                bManualConfigure.Visibility = Visibility.Collapsed;
                bNotConfigured.Visibility = Visibility.Visible;
                bNotconfiguredAutomatic.Visibility = Visibility.Visible;
                bNotconfiguredInstructions.Visibility = Visibility.Visible;
                bInstallComponents.Visibility = Visibility.Collapsed;
                bNotconfiguredIgnore.Visibility = Visibility.Visible;
                lblNotconfiguredMessage.Content =string.Format(WelraLix.SLoc.GetValue("GameList_TelemetryNotConfiguredWarnMessage", "{0} telemetry is not configured"), gameName);


            }
            else if (status == GameInstallStatus.PluginNotInstalled)
            {
                bManualConfigure.Visibility = Visibility.Collapsed;
                bNotConfigured.Visibility = Visibility.Visible;
                bNotconfiguredAutomatic.Visibility = Visibility.Collapsed;
                bNotconfiguredInstructions.Visibility = Visibility.Collapsed;
                bInstallComponents.Visibility = Visibility.Visible;
                bNotconfiguredIgnore.Visibility = Visibility.Collapsed;
                lblNotconfiguredMessage.Content = string.Format(WelraLix.SLoc.GetValue("GameList_MsissingGameComponentsWarnMessage", "{0} requires an additionnal module to be installed"), gameName);

            }
            else
            {
                bManualConfigure.Visibility = Visibility.Collapsed;
                bNotConfigured.Visibility = Visibility.Collapsed;
            }
            // Status is mirrored into the model only when one is attached, so the call also works
            // before binding.
            if (Model != null)
            {
                Model.GameSetupStatus = status;
            }
        }

        private async void btnAutomaticSetup_click(object sender, RoutedEventArgs e)
        {
           // The install manager configures the game and returns the new status, which is fed back
           // through SetGameStatus so the banner shows the result.
           var status= await InstallManager.ConfigureGameWithRights(Model.CurrentGame.Instance.InstallManager, Model.CurrentGame,this);
           SetGameStatus(status,Model.CurrentGame.Name);
        }

        private void btnOpenInstructions_click(object sender, RoutedEventArgs e)
        {
            try
            {
                // FileInfo turns a relative HelpPath into a full path before it is opened; the
                // empty catch means a bad or missing path does nothing and shows no error.
                Process.Start(new  System.IO.FileInfo(Model.CurrentGame.CurrentReader.HelpPath).FullName);
            }
            catch { }
        }

        private void StartGame_Click(object sender, RoutedEventArgs e)
        {
            PluginManager.Instance.StartGame();
        }

        /// <summary>
        /// Raised for the host with the game chosen in the switching dialog; this control does not
        /// change the current game itself.
        /// </summary>
        public event EventHandler<SupportedGameManager> ChangeGame;
        public event EventHandler<SupportedGameManager> ApplyGameSettings;
        public async void btnConfigureGames_Click(object sender, RoutedEventArgs e)
        {
            SupportedGameManager game = Model.CurrentGame;
            await new GameConfigurationManager(game, false).ShowConfigurationDialogWindow(this);

            // Launcher settings are copied into the game settings before the status refresh and
            // before ApplyGameSettings, so subscribers see the values from the dialog.
            game.GameSettings.LauncherSetting = game.Launcher.GetSettings();
            UpdateGameStatus(Model.CurrentGame, Model.PluginManager.GameManager);
            ApplyGameSettings?.Invoke(this, Model.CurrentGame);
        }

        /// <summary>
        /// With no install manager the game counts as Unsupported, and the manual instructions
        /// panel decides what is shown. Otherwise the status is queried again, and any exception is
        /// logged and falls back to Unsupported.
        /// </summary>
        public void UpdateGameStatus(SupportedGameManager game, IGameManager GameManager)
        {
            if (GameManager.InstallManager != null)
            {
                try
                {
                    // Steam paths are refreshed first so the rebuilt install manager and the
                    // detected path it reports use current data.
                    Configuration.RefreshSteamPaths(true);
                    GameManager.InstallManager = game.CurrentReader.GetInstallManager();
                    SimHub.Logging.Current.Info("Checking configuration status for " + GameManager.GameName());
                    SimHub.Logging.Current.Info("Detected install path : " + (game.DetectedInstallPath ?? "None"));
                    var status = GameManager.InstallManager.GetInstallStatus();
                    // A prior dismissal overrides any real status, and SetGameStatus then hides
                    // the not-configured panel.
                    if (game.CurrentReader.GameSettings.AutomaticConfigurationDismissed)
                    {
                        status = GameInstallStatus.UserDismissedAutomaticConfigure;
                    }
                    SetGameStatus(status, game.Name);
                    SimHub.Logging.Current.Info("Configuration status for " + GameManager.GameName()+": "+status.ToString());

                }
                catch (Exception e)
                {
                    SimHub.Logging.Current.Error(e.ToString());
                    SetGameStatus(GameInstallStatus.Unsupported,game.Name);
                }
            }
            else
            {
                // SetGameStatus(Unsupported) collapses bManualConfigure, so the visibility set
                // below must come after this call. The panel appears only when HelpPath is
                // non-empty and the manual instructions have not been dismissed.
                SetGameStatus(GameInstallStatus.Unsupported, game.Name);
              if( !(string.IsNullOrEmpty(game.CurrentReader.HelpPath) || game.CurrentReader.GameSettings.ManualConfigurationDismissed))
              {
                 bManualConfigure.Visibility = Visibility.Visible;
              }else
              {
                    bManualConfigure.Visibility = Visibility.Collapsed;
                }
               
            }
        }



        private void btnOpenManualInstructions_click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new System.IO.FileInfo(Model.CurrentGame.CurrentReader.HelpPath).FullName);
            }
            catch { }

        }

        private async void btnDismissManualInstructions_click(object sender, RoutedEventArgs e)
        {

            // The flag is read by UpdateGameStatus, so the manual panel stays hidden on later
            // refreshes.
            Model.CurrentGame.CurrentReader.GameSettings.ManualConfigurationDismissed = true;
            bManualConfigure.Visibility = Visibility.Collapsed;
            var window = System.Windows.Window.GetWindow(this);
            await SHMessageBox.Show("You can find again the game configuration instructions at anytime by using the \"Game config.\" button","Game configuration",MessageBoxButton.OK,MessageBoxImage.Asterisk);


        }


        private async void btnIgnoreInstructions_click(object sender, RoutedEventArgs e)
        {
            // This flag makes UpdateGameStatus report UserDismissedAutomaticConfigure, which keeps
            // the not-configured panel hidden from then on.
            Model.CurrentGame.CurrentReader.GameSettings.AutomaticConfigurationDismissed = true;
            bNotConfigured.Visibility = Visibility.Collapsed;
            var window = System.Windows.Window.GetWindow(this);
            await SHMessageBox.Show("You can find again the game configuration instructions at anytime by using the \"Game config.\" button", "Game configuration", MessageBoxButton.OK, MessageBoxImage.Asterisk);


        }



        private async void UDPConflictInfos_Click(object sender, RoutedEventArgs e)
        {
            await RTFViewerDialog.ShowHelp(this, "help\\UDPRedirect.rtf");
        }

        private void btnSwithGame_Click(object sender, RoutedEventArgs e)
        {
        }

        private async void AdminInfos_Click(object sender, RoutedEventArgs e)
        {
            await RTFViewerDialog.ShowHelp(this, "help\\AdministratorWarn.rtf");
        }

        private async void changeGame_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new GameSwitchingDialog(Model);
       
            // ChangeGame is raised only when the dialog closes with OK, and it carries the
            // dialog's selected game.
            var result = await dialog.ShowDialogWindowAsync(this);
            if (result == System.Windows.Forms.DialogResult.OK)
                ChangeGame?.Invoke(this,dialog.Result);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops this click from bubbling to parent elements.
            e.Handled= true;
        }
        /// <summary>
        /// Toggles telemetry only for games whose instance implements IManualStartGame. For any
        /// other game GetEnabledStatus yields false and the null-conditional Enable call does
        /// nothing.
        /// </summary>
        private void ActivateTelemetry_Click(object sender, RoutedEventArgs e)
        {
            var instance = ((Model.CurrentGame.Instance as IManualStartGame));
            if(instance?.GetEnabledStatus() ?? false)
            {
                (Model.CurrentGame.Instance as IManualStartGame)?.Disable();
            }else
            {
                (Model.CurrentGame.Instance as IManualStartGame)?.Enable();
            }
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (sender as Border).ContextMenu.DataContext = (sender as Border).DataContext;
            if (Model.CurrentGame.Instance.UDPStatus == null)
            {
                // Handling the opening event cancels the menu, so it is shown only when UDP status
                // is available.
                e.Handled = true;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Model.ShowUdpActivityInHeader = !Model.ShowUdpActivityInHeader;
        }
    }
}
