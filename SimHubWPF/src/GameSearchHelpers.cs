using GamePipeLib.Model.Steam;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using TaltaZa;
using static SimHub.Logging;

namespace SimHubWPF
{
    /// <summary>
    /// Utilities for locating game installation directories.
    /// </summary>
    internal static class GameSearchHelpers
    {
        /// <summary>
        /// Where a registry lookup reads the install folder; Hive defaults to LocalMachine. A null
        /// ValueName reads the key's default value.
        /// </summary>
        internal class RegistryLocation
        {
            public RegistryHive Hive { get; set; } = RegistryHive.LocalMachine;
            public string KeyPath { get; set; }
            public string ValueName { get; set; }
        }

        /// <summary>
        /// X-Plane.exe must report this major file version, e.g. 12 rejects an X-Plane 11 install.
        /// </summary>
        internal static GamePathSearchOptions GetXPlanePathSearchOptions(int version, int? steamId = null) =>
            new GamePathSearchOptions
            {
                SearchExeName = "X-Plane.exe",
                RequiredMajorFileVersion = version,
                SteamId = steamId
            };


        /// <summary>
        /// Join a path and a file/subfolder, returning null if the base path isn't found.
        /// </summary>
        public static string TryCombinePath(string basePath, string relativePath)
        {
            // A blank base gives null instead of a path relative to the working directory.
            if (string.IsNullOrWhiteSpace(basePath))
                return null;
            return Path.Combine(basePath, relativePath);
        }


        internal static Func<string, bool> BuildValidator(GamePathSearchOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // Checks run cheapest first; any failing check rejects the path. A null
            // RequiredFilesInFolder skips that check.
            return exeFullPath =>
            {
                // file must exist
                if (string.IsNullOrWhiteSpace(exeFullPath) || !File.Exists(exeFullPath))
                    return false;

                // must live in the “game folder”
                var folder = Path.GetDirectoryName(exeFullPath);
                if (folder == null)
                    return false;

                // ensure any associated files exist next to the EXE
                if (options.RequiredFilesInFolder != null &&
                    options.RequiredFilesInFolder.Any(file => !File.Exists(Path.Combine(folder, file))))
                    return false;

                // optional MajorFile check
                if (options.RequiredMajorFileVersion.HasValue)
                {
                    // A version that cannot be read counts as a mismatch, not an error.
                    try
                    {
                        var info = FileVersionInfo.GetVersionInfo(exeFullPath);
                        if (info.FileMajorPart != options.RequiredMajorFileVersion.Value)
                            return false;
                    }
                    catch
                    {
                        return false;
                    }
                }

                // any extra user filter
                if (options.OptionalFilter != null && !options.OptionalFilter(exeFullPath))
                    return false;

                return true;
            };
        }


        /// <summary>
        /// Main entry: tries Steam‐root first, then the registry if a location is set,
        /// otherwise the compatibility store.
        /// Picks the first path whose directory looks like the game's folder.
        /// </summary>
        internal static string FindGamePath(GamePathSearchOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            if (string.IsNullOrWhiteSpace(options.SearchExeName))
                throw new ArgumentException("ExeName must be provided.", nameof(options.SearchExeName));

            var checkExeExists = BuildValidator(options);

            try
            {
                // 1) Steam library?
                if (options.SteamId.HasValue)
                {
                    // A Steam hit returns GameDir at once, without the EXE, version or filter
                    // checks.
                    if (SteamRoot.Instance.GetGame(options.SteamId.Value.ToString()) is ILocalSteamApplication game)
                        return game.GameDir;
                }

                // 2) Registry lookup?
                if (options.RegistryLocation != null)
                {
                    try
                    {
                        using (var hiveKey = RegistryKey.OpenBaseKey(options.RegistryLocation.Hive, RegistryView.Default))
                        using (var subkey = hiveKey.OpenSubKey(options.RegistryLocation.KeyPath))
                        {
                            var regPath = subkey?.GetValue(options.RegistryLocation.ValueName) as string;
                            if (!string.IsNullOrWhiteSpace(regPath))
                            {
                                var candidate = Path.Combine(regPath, options.SearchExeName);
                                // Returns the folder from the registry, not the combined EXE path.
                                if (checkExeExists(candidate))
                                    return regPath;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Current.Error($"Registry lookup failed: {ex}");
                    }

                    // With a registry location set, the compatibility store is never tried; a miss
                    // ends in null.
                    return null;
                }

                // 3) Compatibility store fallback?
                foreach (var value in CompatibilityStoreHelper.GetCompabilityStoreValues())
                {
                    // The suffix below is prefixed with a backslash so "MyX-Plane.exe" is not
                    // taken for "X-Plane.exe".
                    if (string.IsNullOrWhiteSpace(value)) continue;

                    // quick suffix test
                    if (!value.EndsWith("\\" + options.SearchExeName, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // apply the same filter pipeline:


                    if (!checkExeExists(value))
                        continue;

                    // winner: its folder
                    return Path.GetDirectoryName(value);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in Steam or the store, is logged and reported as not
                // found.
                Current.Error($"FindGamePath failed: {ex}");
            }

            return null;
        }

        /// <summary>
        /// Turns your options into a lambda that checks if a running process is part of your game.
        /// </summary>
        internal static Func<Process, bool> ToProcessCheckDelegate(this GamePathSearchOptions options)
        {
            // bake up all the “is this EXE my game?” logic once:
            var fileValidator = options.ToCheckDelegate();

            return process =>
            {
                try
                {
                    // A process that has already exited never matches.
                    if (process?.HasExited == true)
                        return false;

                    var fullPath = ProcessInfos.GetProcessPath(process.Id);
                    if (string.IsNullOrWhiteSpace(fullPath))
                        return false;

                    return fileValidator(fullPath);
                }
                catch
                {
                    // Any exception, including a null process reaching process.Id or a path that
                    // cannot be read, yields false.
                    return false;
                }
            };
        }
    }
}
