/*
 * Turns on the game's UDP telemetry by setting TelemetryOutput in the Settings section of the
 * per-user Settings.ini under the local application data folder. GetInstallStatus reports whether
 * that value is in place. Both methods parse with an empty assignment spacer, so entries are
 * written back as key=value.
 */
using ACToolsUtilities.Serialisation;
using GameReaderCommon;
using IniParser.Model;
using System;
using System.IO;
using System.Threading.Tasks;
using TaltaZa;

namespace GSIReader.KayakVR
{
    public class KayakVRInstallManager : GameInstallManagerBase, IGameInstallManager
    {
        public Task<bool> ConfigureGame()
        {
            IniFileReader iniFileReader = new IniFileReader();

            iniFileReader.Parser.Configuration.AssigmentSpacer = "";
            iniFileReader.Parser.Configuration.AllowDuplicateKeys = true;
            iniFileReader.Parser.Configuration.AllowDuplicateSections = true;

            IniData iniData = null;

            // Only an existing file is edited. If the file or its Settings section is missing,
            // false is returned and nothing is backed up or written.
            string iniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Kayak_VR\\Saved\\Config\\WindowsNoEditor\\Settings.ini");

            if (FileOP.Exists(iniPath))
            {
                string ini = File.ReadAllText(iniPath);
                iniData = iniFileReader.ReadData(ini);
                var section = iniData.Sections["Settings"];

                if (section == null)
                {
                    return Task.FromResult(false);
                }

                // The timestamped copy is taken only after the Settings section is known to exist,
                // and before the overwrite below.
                File.Copy(iniPath, iniPath + ".simhubbak_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));

                section["TelemetryOutput"] = "SimRacingStudio";

                // The whole parsed document is written back in place, so the other keys are kept
                // as parsed.
                iniFileReader.SaveFile(iniPath, iniData);
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        public GameInstallStatus GetInstallStatus()
        {

            IniFileReader iniFileReader = new IniFileReader();

            iniFileReader.Parser.Configuration.AssigmentSpacer = "";
            iniFileReader.Parser.Configuration.AllowDuplicateKeys = true;
            iniFileReader.Parser.Configuration.AllowDuplicateSections = true;

            string iniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Kayak_VR\\Saved\\Config\\WindowsNoEditor\\Settings.ini");

            if (FileOP.Exists(iniPath))
            {
                try
                {
                    string ini = File.ReadAllText(iniPath);
                    var iniData = iniFileReader.ReadData(ini);

                    var section = iniData.Sections["Settings"];
                    if (section == null)
                    {
                        return GameInstallStatus.NotInstalled;
                    }
                    else
                    {
                        // Any other value, or a missing key, counts as NotInstalled. A read or
                        // parse failure gives Error, and a missing file gives GameNotFound.
                        if (section.ContainsKey("TelemetryOutput") && section["TelemetryOutput"] == "SimRacingStudio")
                        {
                            return GameInstallStatus.Installed;
                        }
                        return GameInstallStatus.NotInstalled;
                    }
                }
                catch (Exception)
                {
                    return GameInstallStatus.Error;
                }
            }
            else
            {
                return GameInstallStatus.GameNotFound;
            }
        }
    }
}
