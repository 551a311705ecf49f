/*
 * Holds per-game install lookups, each using one of two sources. One is the compatibility store
 * value list, matched by exe-name suffix plus a marker file beside the exe. The other is a fixed
 * registry key under the current user or local machine hive. Every method except the last catches
 * exceptions, logs them through the shared error logger and returns null, which also means not
 * found. Return shapes differ: some give the install folder, some give the exe path, and one
 * climbs two levels above the exe.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using static SimHub.Logging;

namespace SimHubWPF
{
    internal class GameSearchHelpersLegacy
    {
        internal static string GetIracingBetaUIPath()
        {
            try
            {
                // Returns the full exe path, not its folder. A stored path qualifies only if the
                // file still exists and a file named version sits beside it, and the first match
                // in store order wins.
                return CompatibilityStoreHelper.GetCompabilityStoreValues().FirstOrDefault(i => i != null && i.EndsWith(@"ui\iRacingUI.exe", StringComparison.InvariantCultureIgnoreCase) && File.Exists(i) && File.Exists(Path.Combine(Path.GetDirectoryName(i), "version")));
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetLFSPath()
        {
            try
            {
                var lfsKey = Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed");
                // GetValue(null) reads the key's default value, and the as cast turns non-string
                // data into null.
                var lfsPath = lfsKey?.GetValue(null) as string;
                // Only a missing key or a missing or non-string default value sends the lookup to
                // the second key.
                if (lfsPath == null)
                {
                    lfsKey = Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed (2)");
                    lfsPath = lfsKey?.GetValue(null) as string;
                }

                // Returns the exe path joined onto the stored folder, or null when neither key
                // yields a string. The file's existence is not checked.
                return lfsPath != null ? Path.Combine(lfsPath, "lfs.exe") : lfsPath;
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetMXBikePath()
        {
            try
            {
                string result = null;
                // The suffix includes the backslash, so a name that only ends in the same letters,
                // such as superbikes.exe, does not match. A core.ini file must also sit beside the
                // exe.
                result = CompatibilityStoreHelper.GetCompabilityStoreValues().FirstOrDefault(i => i != null && i.EndsWith(@"\mxbikes.exe", StringComparison.InvariantCultureIgnoreCase) && File.Exists(i) && File.Exists(Path.Combine(Path.GetDirectoryName(i), "core.ini")));
                if (!string.IsNullOrEmpty(result))
                {
                    // Trims to the folder, so C:\Games\X\mxbikes.exe becomes C:\Games\X. A null
                    // result from FirstOrDefault skips this and is returned as is.
                    result = Path.GetDirectoryName(result);
                }
                return result;
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetVolvoTheGamePath()
        {
            try
            {
                string result = null;
                // Uses the same pattern as the method above, with Volvo_Info.dll as the marker
                // file that must sit beside the exe.
                result = CompatibilityStoreHelper.GetCompabilityStoreValues().FirstOrDefault(i => i != null && i.EndsWith(@"\volvo.exe", StringComparison.InvariantCultureIgnoreCase) && File.Exists(i) && File.Exists(Path.Combine(Path.GetDirectoryName(i), "Volvo_Info.dll")));
                if (!string.IsNullOrEmpty(result))
                {
                    result = Path.GetDirectoryName(result);
                }
                return result;
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetCondor3GamePath()
        {
            try
            {
                string installPath = null;
                // A missing key leaves the method returning null without throwing.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Condor3");

                if (key != null)
                {
                    installPath = key.GetValue("InstallDir") as string;

                    // Unlike the registry lookups further down, this one confirms Condor.exe
                    // exists in the stored folder before returning it. A stored folder without the
                    // exe yields null.
                    if (installPath != null && File.Exists(Path.Combine(installPath, "Condor.exe")))
                    {
                        return installPath;
                    }
                }
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetCondor2GamePath()
        {
            try
            {
                string installPath = null;
                // Works the same as the method above but reads a separate key; both expect
                // Condor.exe in the returned folder.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Condor2");
                
                if (key != null)
                {
                    installPath = key.GetValue("InstallDir") as string;

                    if (installPath != null && File.Exists(Path.Combine(installPath, "Condor.exe")))
                    {
                        return installPath;
                    }
                }   
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetIL2GamePath()
        {
            try
            {
                string gamePath = null;
                // A launcher.exe file must sit beside the matched exe.
                gamePath = CompatibilityStoreHelper.GetCompabilityStoreValues().FirstOrDefault(i => i != null && i.EndsWith(@"\Il-2.exe", StringComparison.InvariantCultureIgnoreCase) && File.Exists(i) && File.Exists(Path.Combine(Path.GetDirectoryName(i), "launcher.exe")));
                if (!string.IsNullOrEmpty(gamePath))
                {
                    // Climbs two levels from the exe's folder and normalizes the result. For
                    // C:\G\bin\game\x.exe the folder is C:\G\bin\game, and FullName resolves
                    // C:\G\bin\game\..\.. to C:\G.
                    gamePath = new FileInfo(Path.Combine(Path.GetDirectoryName(gamePath), "..", "..")).FullName;
                }
                return gamePath;
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetGPBikePath()
        {
            try
            {
                string result = null;
                // Applies the same checks as the mxbikes lookup, written as a loop. Entries
                // failing either file test are skipped, and running out of entries returns null.
                foreach (var path in CompatibilityStoreHelper.GetCompabilityStoreValues().Where(i => i != null && i.EndsWith(@"\gpbikes.exe", StringComparison.InvariantCultureIgnoreCase)))
                {
                    if (!File.Exists(path))
                    {
                        continue;
                    }
                    if (!File.Exists(Path.Combine(Path.GetDirectoryName(path), "core.ini")))
                    {
                        continue;
                    }
                    return Path.GetDirectoryName(path);
                }
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetBMWM3Path()
        {
            try
            {
                // Reads InstallDir from a fixed local-machine key and returns the exe path without
                // checking that the file exists. A missing key or value gives null.
                string installPath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Blimey! Games\BMW")?.GetValue("InstallDir") as string;
                if (installPath != null)
                {
                    return Path.Combine(installPath, "BMW.exe");
                }
                return installPath;
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetTrackManiaTurboPath()
        {
            try
            {
                // Uses the same registry-only pattern as the method above, with a different key
                // and exe name.
                string installPath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ubisoft\TrackmaniaTurbo")?.GetValue("InstallDir") as string;

                if (installPath != null)
                {
                    return Path.Combine(installPath, "TrackmaniaTurbo.exe");
                }
                return installPath;
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetRBRPath()
        {
            try
            {
                // The folder is the key's own default value (GetValue(null)), not a named value.
                var installPath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SCi Games\Richard Burns Rally\InstallPath")?.GetValue(null) as string;

                if (installPath != null)
                {
                    return Path.Combine(installPath, "RichardBurnsRally_SSE.exe");
                }
                return installPath;
            }
            catch (Exception e)
            {
                Current.Error($"{e}");
            }
            return null; //not found
        }

        internal static string GetFalconBMSPath()
        {
            // This lookup has no try block, so registry exceptions reach the caller. The key path
            // names the 32-bit redirected node explicitly, and the baseDir folder is returned
            // unchecked.
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Benchmark Sims\Falcon BMS 4.38")?.GetValue("baseDir") as string;
        }
    }
}
