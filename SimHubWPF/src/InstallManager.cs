/*
 * Wraps a game install manager's configuration call in a user-facing flow. It asks the user to
 * confirm that the game is closed, runs the configuration for the current reader's type, then
 * reads the install status again to choose a success or failure message. Configuration exceptions
 * are logged instead of thrown, so the status read afterwards decides the outcome. On cancel
 * nothing is configured and the current status is returned.
 */
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace SimHubWPF
{
    public static class InstallManager
    {
        public static async System.Threading.Tasks.Task<GameInstallStatus> ConfigureGameWithRights(this IGameInstallManager source, SupportedGameManager game, FrameworkElement control) {
            var window=Window.GetWindow(control);

            // Only the OK button continues; the result is compared against the Windows Forms
            // DialogResult.OK value.
            if((await SHMessageBox.Show(
                string.Format(
                    WelraLix.SLoc.GetValue ("GameList_AutomaticSetup_CloseGameBefore",
                    "SimHub will now configure the telemetry, please make sure that {0} is closed before."), game.Name), 
                    WelraLix.SLoc.GetValue ("GameList_AutomaticSetup_CloseGameBeforeTitle",
                    "Automatic game telemetry configuration"), 
                    MessageBoxButton.OKCancel, 
                    MessageBoxImage.Information)==DialogResult.OK)) 
            {

                try
                {
                    // The current reader's type tells the manager which game setup to apply.
                    await source.ConfigureGameWithRights(game.CurrentReader.Type);
                }
                catch(Exception ex)
                {
                    SimHub.Logging.Current.Error(ex);
                }

                // The status is read again whether or not the configuration threw, so a partial
                // success can still count as Installed.
                var newStatus=source.GameInstallStatusSafe();
                if(newStatus==GameInstallStatus.Installed) 
                {
                    // The game manager is told only when the status reads Installed.
                    SimHub.Plugins.PluginManager.Instance.GameManager.AutomaticConfigurationApplied();
                    await SHMessageBox.Show(
                        string.Format(WelraLix.SLoc.GetValue ("GameList_AutomaticSetup_ConfigurationSuccessfulMessage",null), game.Name), 
                        WelraLix.SLoc.GetValue ("GameList_AutomaticSetup_ConfigurationSuccessfulTitle",null), 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Information);    
                }    
                else
                {
                    await SHMessageBox.Show(
                        WelraLix.SLoc.GetValue ("GameList_AutomaticSetup_ConfigurationFailedMessage",null),
                        WelraLix.SLoc.GetValue ("GameList_AutomaticSetup_ConfigurationFailedTitle",null),
                        MessageBoxButton.OK, 
                        MessageBoxImage.Error);
                }

                // Returns the status read after the attempt, so callers can act on it without
                // querying again.
                return newStatus;
            }

            // Cancel path: the status is returned unchanged.
            return source.GameInstallStatusSafe();
        }
    }
}
