using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace GamePipeLib.Model.Steam
{
    /// <summary>
    /// The Steam install of this machine: its library folders (steamapps/libraryfolders.vdf) and the games
    /// installed in them (steamapps/appmanifest_{appid}.acf).
    /// </summary>
    public class SteamRoot
    {
        private static SteamRoot instance;

        public static SteamRoot Instance => instance ?? (instance = new SteamRoot(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) as string));

        private readonly string steamPath;

        public SteamRoot(string steamPath)
        {
            this.steamPath = steamPath;
        }

        /// <summary>The library folders: Steam's own folder, then those libraryfolders.vdf names.</summary>
        public IEnumerable<string> GetLibraries()
        {
            if (string.IsNullOrEmpty(steamPath) || !Directory.Exists(steamPath)) yield break;
            yield return steamPath;
            var vdf = Path.Combine(steamPath, "steamapps", "libraryfolders.vdf");
            if (!File.Exists(vdf)) yield break;
            foreach (Match m in Regex.Matches(File.ReadAllText(vdf), "\"(?:path|\\d+)\"\\s+\"([^\"]+)\""))
            {
                var path = m.Groups[1].Value.Replace(@"\\", @"\");
                if (Directory.Exists(path) && !string.Equals(Path.GetFullPath(path), Path.GetFullPath(steamPath), System.StringComparison.OrdinalIgnoreCase)) yield return path;
            }
        }

        /// <summary>The installed game of that Steam app id, or null when no library holds it.</summary>
        public ILocalSteamApplication GetGame(string appId)
        {
            return GetLibraries()
                .Select(lib => Path.Combine(lib, "steamapps", "appmanifest_" + appId + ".acf"))
                .Where(File.Exists)
                .Select(acf => new LocalSteamApplication(acf))
                .FirstOrDefault();
        }
    }

    /// <summary>A game of a Steam library, read from its appmanifest .acf file.</summary>
    public class LocalSteamApplication : ILocalSteamApplication
    {
        private readonly string acfPath;

        public LocalSteamApplication(string acfPath)
        {
            this.acfPath = acfPath;
            RefreshFromAcf();
        }

        public string GameName { get; private set; }

        public string AppId { get; private set; }

        public string InstallDir { get; private set; }

        public string GameDir => Path.Combine(Path.GetDirectoryName(acfPath), "common", InstallDir ?? "");

        public void RefreshFromAcf()
        {
            var text = File.ReadAllText(acfPath);
            string Read(string key) => Regex.Match(text, "\"" + key + "\"\\s+\"([^\"]*)\"", RegexOptions.IgnoreCase).Groups[1].Value;
            AppId = Read("appid");
            GameName = Read("name");
            InstallDir = Read("installdir");
        }
    }
}
