/*
 * Extension that walks the user through automatic telemetry configuration for a game. It asks the
 * user to close the game, runs the install manager's configuration, and then reads the status
 * again to decide which result message to show. The status read after the attempt is returned to
 * the caller, which refreshes its view from it.
 */
using GameReaderCommon;
using MahApps.Metro.Controls;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHubWPF.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace SimHubWPF
{
    public static class InstallManager
    {
        public static async Task<GameInstallStatus> ConfigureGameWithRights(
            this IGameInstallManager source,
            SupportedGameManager game,
            FrameworkElement control
        )
        {
            var window = Window.GetWindow(control);
            var result = await SHMessageBox.Show(String.Format(WelraLix.SLoc.GetValue("GameList_AutomaticSetup_CloseGameBefore", "SimHub will now configure the telemetry, please make sure that {0} is closed before."), game.Name),
                WelraLix.SLoc.GetValue("GameList_AutomaticSetup_CloseGameBeforeTitle", "Automatic game telemetry configuration"), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Exceptions are logged rather than rethrown. The status check below then
                    // decides what the user sees, so a thrown error shows the failure message.
                    await source.ConfigureGameWithRights(game.CurrentReader.Type);
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Error(ex);
                }

                var newStatus = source.GameInstallStatusSafe();

                // Only Installed counts as success; any other status shows the failure message.
                if (newStatus == GameInstallStatus.Installed)
                {
                    // The game manager is told about the new configuration only on success.
                    PluginManager.Instance.GameManager.AutomaticConfigurationApplied();
                    await SHMessageBox.Show(
                        control,
                        String.Format(
                            WelraLix.SLoc.GetValue(
                                "GameList_AutomaticSetup_ConfigurationSuccessfulMessage",
                                null
                            ),
                            game.Name
                        ),
                        WelraLix.SLoc.GetValue(
                            "GameList_AutomaticSetup_ConfigurationSuccessfulTitle",
                            null
                        ),
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk
                    );
                }
                else
                {
                    await SHMessageBox.Show(
                        control,
                        WelraLix.SLoc.GetValue(
                            "GameList_AutomaticSetup_ConfigurationFailedMessage",
                            null
                        ),
                        WelraLix.SLoc.GetValue(
                            "GameList_AutomaticSetup_ConfigurationFailedTitle",
                            null
                        ),
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand
                    );
                }

                return newStatus;
            }
            else
            {
                // On cancel nothing is changed, and the current status is returned.
                return source.GameInstallStatusSafe();
            }
        }
    }

}
