using System.Windows.Controls;

namespace GameReaderCommon.Launcher
{
    /// <summary>
    /// Pluggable game launcher with its own WPF editor and JSON-serialized settings.
    /// </summary>
    public interface ILauncher
    {
        System.Windows.Controls.UserControl EditControl { get; }

        /// <summary>
        /// Infos that can be accessed by different Launcher
        /// </summary>
        /// <param name="infos"></param>
        void SetLauncherInfos(ILauncherInfos infos);

        /// <summary>
        /// Loads the settings from the Shared object
        /// </summary>
        /// <param name="settings"></param>
        void LoadSettings(string settings);

        /// <summary>
        /// returns the settings in a json format
        /// </summary>
        /// <returns></returns>
        string GetSettings();

        /// <summary>
        /// Launches the game
        /// </summary>
        /// <returns></returns>
        bool Launch();

    }
}
