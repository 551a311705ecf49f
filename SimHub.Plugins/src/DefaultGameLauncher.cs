using GameReaderCommon.Launcher;
using GameReaderCommon.Launcher.Default;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Windows.Controls;

namespace SimHub.Plugins
{
    /// <summary>
    /// Starts a supported game with its default startup command, one of its startup options, or a
    /// command the user gave (Custom mode). Has no editor of its own.
    /// </summary>
    internal class DefaultGameLauncher : ILauncher
    {
        private ILauncherInfos infos;
        private Settings settings = new Settings();

        private class Settings
        {
            public DefaultLauncherMode Mode { get; set; }
            public string StartupOption { get; set; }
            public string CustomCommand { get; set; }
        }

        public UserControl EditControl => null;

        public void SetLauncherInfos(ILauncherInfos infos) => this.infos = infos;

        public void LoadSettings(string settings)
        {
            // Blank text, or JSON that reads as null, gives the default settings.
            this.settings = (string.IsNullOrWhiteSpace(settings) ? null : JsonConvert.DeserializeObject<Settings>(settings)) ?? new Settings();
        }

        public string GetSettings() => JsonConvert.SerializeObject(settings);

        public bool Launch()
        {
            string command = infos.DefaultStartupCommand;
            // Custom mode uses only the user's command; a blank one makes Launch return false.
            if (settings.Mode == DefaultLauncherMode.Custom)
            {
                command = settings.CustomCommand;
            }
            else if (settings.StartupOption != null && infos.SteamStartupOptions != null && infos.SteamStartupOptions.TryGetValue(settings.StartupOption, out var option))
            {
                // {steamid} in the option's command becomes the game's Steam id. An option without
                // a command ends in false below.
                command = option.Command?.Replace("{steamid}", infos.SteamId);
            }
            if (string.IsNullOrWhiteSpace(command))
            {
                return false;
            }
            var arguments = infos.SteamArguments;
            if (command.StartsWith("steam://"))
            {
                // Steam takes the game's arguments after a double slash.
                Process.Start(string.IsNullOrWhiteSpace(arguments) ? command : command + "//" + arguments);
            }
            else
            {
                // Shell execute lets the command be a document or URL as well as a program.
                Process.Start(new ProcessStartInfo(command, arguments ?? "") { UseShellExecute = true });
            }
            return true;
        }
    }
}
