/*
 * WRCGenerationsInstallManager and TDUSCInstallManager share identical logic and differ only in
 * the key prefix and the settings folder. ConfigureGame reads the game's UserSettings.cfg from the
 * user's Documents folder, rewrites or appends four telemetry lines, and writes the file back.
 * GetInstallStatus reads the same file and reports Installed only when all four lines hold exactly
 * those values. SetValue, CheckFor and Normalize are the helpers both public methods rely on. Both
 * methods rebuild the port line from UDPPort, so after the port changes the status is NotInstalled
 * until ConfigureGame runs again.
 */
namespace LorvoTro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using GameReaderCommon;

    using static SimHub.Logging;

    public class WRCGenerationsInstallManager : GameInstallManagerBase, IGameInstallManager
    {
        /// <summary>
        /// The reported install path comes from the base class's Steam lookup; the settings file
        /// edited here is located separately, under the Documents folder.
        /// </summary>
        public virtual string InstallPath => this.SteamInstallPath;

        public Task<bool> ConfigureGame()
        {
            // Get the path to the file UserSettings.cfg
            var userSettingsFile = GetUserSettingsPath();

            // Load up the user file
            var usersettingslines = new List<string>();
            // A missing file is not an error: the list stays empty, all four settings are
            // appended, and WriteAllLines creates the file.
            if (File.Exists(userSettingsFile))
            {
                usersettingslines = File.ReadAllLines(userSettingsFile).ToList();
            }

            // These values must match the ones GetInstallStatus checks, or a freshly configured
            // game would still report NotInstalled.
            this.SetValue(usersettingslines, "WRC.Telemetry.TelemetryRate", "60");
            this.SetValue(usersettingslines, "WRC.Telemetry.TelemetryAdress", "\"127.0.1.1\"");
            this.SetValue(usersettingslines, "WRC.Telemetry.EnableTelemetry", "true");
            this.SetValue(usersettingslines, "WRC.Telemetry.TelemetryPort", this.UDPPort.ToString());

            // The whole file is rewritten with every other line kept in its order; read and write
            // errors are not caught here, unlike in GetInstallStatus, and the returned task is
            // already complete.
            File.WriteAllLines(userSettingsFile, usersettingslines);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Replaces the first line whose whitespace-free, lower-cased text begins with the key, or
        /// appends one if none does, and always writes the canonical form key = value;. Example
        /// with UDPPort 6000: the line "  wrc.telemetry.telemetryport\t= 5000;" normalizes to
        /// "wrc.telemetry.telemetryport=5000;", which starts with the lowered key, so it becomes
        /// "WRC.Telemetry.TelemetryPort = 6000;".
        /// </summary>
        private void SetValue(List<string> lines, string key, string value)
        {
            var newvalue = key + " = " + value + ";";

            var index = -1;
            for (var i = 0; i < lines.Count; i++)
            {
                // The match is a prefix test on the whole line, so the old value and anything
                // after it are ignored; only the first match is replaced and any later duplicates
                // stay as they are.
                if (Normalize(lines[i]).ToLower().StartsWith(key.ToLower()))
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                lines.Add(newvalue);
            }
            else
            {
                lines[index] = newvalue;
            }
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                var userSettingsFile = GetUserSettingsPath();

                if (File.Exists(userSettingsFile))
                {
                    var alllines = File.ReadAllLines(userSettingsFile);

                    // All four checks must pass, and && stops at the first mismatch.
                    return this.CheckFor(alllines, "WRC.Telemetry.TelemetryRate", "60")
                           && this.CheckFor(alllines, "WRC.Telemetry.TelemetryAdress", "\"127.0.1.1\"")
                           && this.CheckFor(alllines, "WRC.Telemetry.EnableTelemetry", "true")
                           && this.CheckFor(alllines, "WRC.Telemetry.TelemetryPort", this.UDPPort.ToString())
                               ? GameInstallStatus.Installed
                               : GameInstallStatus.NotInstalled;
                }

                // No settings file means nothing has been configured yet.
                return GameInstallStatus.NotInstalled;
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable file, is logged and reported as InstallError
                // instead of being thrown to the caller.
                Current.Error(ex.ToString());
                return GameInstallStatus.InstallError;
            }

        }

        /// <summary>
        /// Personal resolves to the user's Documents folder on Windows, so the file sits at
        /// Documents\My Games\WRCG\UserSettings.cfg.
        /// </summary>
        private static string GetUserSettingsPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "My Games",
                "WRCG",
                "UserSettings.cfg");
        }

        /// <summary>
        /// Unlike the prefix test in SetValue, this needs a whole line equal to the expected one
        /// after whitespace removal, and the comparison is case-sensitive; for example
        /// "WRC.Telemetry.EnableTelemetry = true;" matches, but the same line followed by "// x"
        /// does not.
        /// </summary>
        private bool CheckFor(string[] lines, string key, string value)
        {
            var checkvalue = Normalize(key + " = " + value + ";");

            return lines.Select(i => Normalize(i)).Any(i => i == checkvalue);
        }

        /// <summary>
        /// Removes every space and tab, not only those at the ends, so "a = b ;" and "a=b;" compare
        /// equal; Trim then drops other edge whitespace such as a carriage return.
        /// </summary>
        private static string Normalize(string line)
        {
            return line.Replace(" ", "").Replace("\t", "").Trim();
        }
    }

    /// <summary>
    /// Same logic as WRCGenerationsInstallManager, but the keys use the Rc2.Telemetry prefix and
    /// the file sits in a different My Games subfolder.
    /// </summary>
    public class TDUSCInstallManager : GameInstallManagerBase, IGameInstallManager
    {
        public virtual string InstallPath => this.SteamInstallPath;

        public Task<bool> ConfigureGame()
        {
            // Get the path to the file UserSettings.cfg
            var userSettingsFile = GetUserSettingsPath();

            // Load up the user file
            var usersettingslines = new List<string>();
            if (File.Exists(userSettingsFile))
            {
                usersettingslines = File.ReadAllLines(userSettingsFile).ToList();
            }

            this.SetValue(usersettingslines, "Rc2.Telemetry.TelemetryRate", "60");
            this.SetValue(usersettingslines, "Rc2.Telemetry.TelemetryAdress", "\"127.0.1.1\"");
            this.SetValue(usersettingslines, "Rc2.Telemetry.EnableTelemetry", "true");
            this.SetValue(usersettingslines, "Rc2.Telemetry.TelemetryPort", this.UDPPort.ToString());

            File.WriteAllLines(userSettingsFile, usersettingslines);
            return Task.FromResult(true);
        }

        private void SetValue(List<string> lines, string key, string value)
        {
            var newvalue = key + " = " + value + ";";

            var index = -1;
            for (var i = 0; i < lines.Count; i++)
            {
                if (Normalize(lines[i]).ToLower().StartsWith(key.ToLower()))
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                lines.Add(newvalue);
            }
            else
            {
                lines[index] = newvalue;
            }
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                var userSettingsFile = GetUserSettingsPath();

                if (File.Exists(userSettingsFile))
                {
                    var alllines = File.ReadAllLines(userSettingsFile);

                    // As above, Installed requires all four Rc2 lines to match exactly, including
                    // the current UDPPort.
                    return this.CheckFor(alllines, "Rc2.Telemetry.TelemetryRate", "60")
                           && this.CheckFor(alllines, "Rc2.Telemetry.TelemetryAdress", "\"127.0.1.1\"")
                           && this.CheckFor(alllines, "Rc2.Telemetry.EnableTelemetry", "true")
                           && this.CheckFor(alllines, "Rc2.Telemetry.TelemetryPort", this.UDPPort.ToString())
                               ? GameInstallStatus.Installed
                               : GameInstallStatus.NotInstalled;
                }

                return GameInstallStatus.NotInstalled;
            }
            catch (Exception ex)
            {
                Current.Error(ex.ToString());
                return GameInstallStatus.InstallError;
            }

        }

        private static string GetUserSettingsPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "My Games",
                "Test Drive Unlimited Solar Crown",
                "UserSettings.cfg");
        }

        private bool CheckFor(string[] lines, string key, string value)
        {
            var checkvalue = Normalize(key + " = " + value + ";");

            return lines.Select(i => Normalize(i)).Any(i => i == checkvalue);
        }

        private static string Normalize(string line)
        {
            return line.Replace(" ", "").Replace("\t", "").Trim();
        }
    }
}
