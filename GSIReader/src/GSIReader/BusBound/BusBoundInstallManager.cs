/*
 * Turns on the bus game's local telemetry by editing GameUserSettings.ini under the user's local
 * application data folder, and reports whether that setting is present and enabled. Both public
 * methods read the file with the same lenient parser. They find the telemetry key by searching
 * every section for LocalTelemetryEnabled, not by section name. ConfigureGame falls back to the
 * named settings section, creating it if needed, copies the file to a timestamped backup and then
 * writes the key as true. GetInstallStatus gives separate statuses for a missing file, a missing
 * key, a value other than true and a parse failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ACToolsUtilities.Serialisation;
using GameReaderCommon;
using IniParser.Model;
using TaltaZa;

namespace GSIReader.BusBound
{
    public class BusBoundInstallManager : GameInstallManagerBase, IGameInstallManager
    {
        private const string TelemetrySectionName = "/Script/BusGame.BusGameUserSettings";
        private const string TelemetryKey = "LocalTelemetryEnabled";

        /// <summary>
        /// Returns false without touching anything when the config file is absent; otherwise it
        /// always writes and returns true.
        /// </summary>
        public Task<bool> ConfigureGame()
        {
            string configPath = GetConfigPath();
            if (!FileOP.Exists(configPath))
            {
                return Task.FromResult(false);
            }

            IniFileReader reader = CreateParser();
            IniData data = reader.ReadData(File.ReadAllText(configPath));
            // A section that already holds the key wins over the named section, so an existing key
            // is updated where it is rather than duplicated.
            KeyDataCollection telemetry = FindTelemetrySection(data)
                ?? data.Sections[TelemetrySectionName];
            if (telemetry == null)
            {
                data.Sections.AddSection(TelemetrySectionName);
                telemetry = data.Sections[TelemetrySectionName];
            }

            // Keeps the previous settings beside the file, named with a backup suffix plus the
            // current time, before the rewrite.
            File.Copy(configPath, configPath + ".simhubbak_" + DateTime.Now.ToString("yyyyddmm_HHmmss"));
            telemetry[TelemetryKey] = "true";
            reader.SaveFile(configPath, data);
            return Task.FromResult(true);
        }

        public GameInstallStatus GetInstallStatus()
        {
            string configPath = GetConfigPath();
            if (!FileOP.Exists(configPath))
            {
                return GameInstallStatus.NotInstalled;
            }

            try
            {
                IniData data = CreateParser().ReadData(File.ReadAllText(configPath));
                KeyDataCollection telemetry = FindTelemetrySection(data);
                if (telemetry == null)
                {
                    // A file with no LocalTelemetryEnabled key in any section reports
                    // NotConfigurable, even though ConfigureGame would add the key to the named
                    // section.
                    return GameInstallStatus.NotConfigurable;
                }

                // The comparison ignores case, so True or TRUE also count as configured; any other
                // value, including empty, is NotConfigured.
                return string.Equals(telemetry[TelemetryKey], "true", StringComparison.InvariantCultureIgnoreCase)
                    ? GameInstallStatus.InstalledAndConfigured
                    : GameInstallStatus.NotConfigured;
            }
            catch
            {
                // Any failure reading or parsing the file becomes Unknown instead of propagating.
                return GameInstallStatus.Unknown;
            }
        }

        private static IniFileReader CreateParser()
        {
            IniFileReader parser = new IniFileReader();
            // An empty spacer writes key=value with no spaces around the equals sign. Duplicate
            // keys and sections are allowed so that files containing repeats still parse.
            parser.Parser.Configuration.AssigmentSpacer = "";
            parser.Parser.Configuration.AllowDuplicateKeys = true;
            parser.Parser.Configuration.AllowDuplicateSections = true;
            return parser;
        }

        private static KeyDataCollection FindTelemetrySection(IniData content)
        {
            // Returns the key collection of the first section, in file order, that contains the
            // telemetry key, or null when none does.
            return content.Sections
                .Select(section =>
                {
                    if (!section.Keys.ContainsKey(TelemetryKey))
                    {
                        return null;
                    }
                    return section.Keys;
                })
                .FirstOrDefault(keys => keys != null);
        }

        private static string GetConfigPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Bus Bound\\Saved\\Config\\Windows\\GameUserSettings.ini");
        }
    }
}
