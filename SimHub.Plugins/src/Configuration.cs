using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SimHub.Plugins
{
    /// <summary>
    /// Program-wide configuration: the list of supported games and the game-wide settings actions.
    /// </summary>
    public static partial class Configuration
    {
        private static bool steamPathsRefreshed;

        public static ObservableCollection<SupportedGameManager> Games { get; } = new ObservableCollection<SupportedGameManager>();

        /// <summary>
        /// Raised once the user has applied a game configuration.
        /// </summary>
        public static event EventHandler GameConfigurationApplied;

        /// <summary>
        /// Saves every game's settings and tells listeners the configuration was applied.
        /// </summary>
        public static void OnGameConfigurationApplied()
        {
            foreach (var game in Games)
            {
                game.SaveSettings();
            }
            GameConfigurationApplied?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Sets DetectedInstallPath of each game with a Steam id from the Steam libraries; done once
        /// unless forced.
        /// </summary>
        public static void RefreshSteamPaths(bool force)
        {
            if (steamPathsRefreshed && !force)
            {
                return;
            }
            steamPathsRefreshed = true;
            var steamPath = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) as string;
            if (string.IsNullOrEmpty(steamPath))
            {
                return;
            }
            var libraries = new List<string> { steamPath };
            var libraryFile = Path.Combine(steamPath, "steamapps", "libraryfolders.vdf");
            if (File.Exists(libraryFile))
            {
                libraries.AddRange(Regex.Matches(File.ReadAllText(libraryFile), "\"path\"\\s+\"(.+?)\"").Cast<Match>()
                    .Select(m => m.Groups[1].Value.Replace(@"\\", @"\")));
            }
            foreach (var game in Games.Where(i => !string.IsNullOrEmpty(i.SteamId)))
            {
                foreach (var library in libraries.Distinct(StringComparer.InvariantCultureIgnoreCase))
                {
                    var manifest = Path.Combine(library, "steamapps", "appmanifest_" + game.SteamId + ".acf");
                    var installDir = File.Exists(manifest) ? Regex.Match(File.ReadAllText(manifest), "\"installdir\"\\s+\"(.+?)\"") : Match.Empty;
                    if (installDir.Success)
                    {
                        game.DetectedInstallPath = Path.Combine(library, "steamapps", "common", installDir.Groups[1].Value);
                        break;
                    }
                }
            }
        }
    }
}
