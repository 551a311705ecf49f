/*
 * Configures and checks the game's UDP telemetry output by editing startup.cfg under the Steam
 * install path. ConfigureGame and GetInstallStatus both first rename every [END] header to a
 * unique [END <guid>] so the INI parser keeps the repeated blocks apart. They then look up the
 * telemetrydevice and motiondevice sections. ConfigureGame writes the same address, decimation,
 * enable flag and port into both blocks, and restores the [END] headers before overwriting the
 * file. GetInstallStatus reports Installed only when both blocks hold exactly those values.
 */
using GameReaderCommon;
using IniParser.Model;
using System;
using System.IO;
using AcTools.Utils.Helpers;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using ACToolsUtilities.Serialisation;
using TaltaZa;

namespace GSIReader.IL2
{
    public class IL2InstallManager : GameInstallManagerBase, IGameInstallManager
    {
        public Task<bool> ConfigureGame()
        {
            IniFileReader iniFileReader = new IniFileReader();

            // A single-space spacer writes entries as "key = value". Duplicate keys and sections
            // are allowed so the repeated block headers of this format parse at all.
            iniFileReader.Parser.Configuration.AssigmentSpacer = " ";
            iniFileReader.Parser.Configuration.AllowDuplicateKeys = true;
            iniFileReader.Parser.Configuration.AllowDuplicateSections = true;

            IniData iniData = null;

            string iniPath = SteamInstallPath + @"\data\startup.cfg";

            // When the file is absent nothing is written and the result is false.
            if (FileOP.Exists(iniPath))
            {
                string ini = File.ReadAllText(iniPath);

                // Ugly hack to prevent dupes collision
                while (ini.Contains("[END]"))
                {
                    // Each pass tags the last remaining [END] with a fresh GUID, so the loop stops
                    // once none are left. A file with three [END] headers takes three passes and
                    // yields three distinct section names.
                    ini = ini.ReplaceLastOccurrence("[END]", string.Format("[END {0}]", Guid.NewGuid()));
                }

                iniData = iniFileReader.ReadData(ini);
                // The name includes "KEY = " because the block headers read [KEY =
                // telemetrydevice]. A missing block comes back as null.
                var entries = iniData.Sections["KEY = telemetrydevice"];

                if (entries != null)
                {
                    SetFields(entries);
                }
                else
                {
                    // A missing block is added along with a uniquely named END section, which the
                    // regex below turns back into a plain [END] that closes the new block.
                    iniData.Sections.AddSection("KEY = telemetrydevice");
                    SetFields((iniData.Sections["KEY = telemetrydevice"]));
                    iniData.Sections.AddSection(string.Format("END {0}", Guid.NewGuid()));
                }

                var motionentries = iniData.Sections["KEY = motiondevice"];

                if (motionentries != null)
                {
                    SetFields(motionentries);
                }
                else
                {
                    iniData.Sections.AddSection("KEY = motiondevice");
                    SetFields((iniData.Sections["KEY = motiondevice"]));
                    iniData.Sections.AddSection(string.Format("END {0}", Guid.NewGuid()));
                }

                // Copy globally as backup
                File.Copy(iniPath, iniPath + ".simhubbak_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));

                // Save with unique extension
                iniFileReader.SaveFile(iniPath + ".new.ini", iniData);

                // Read content, fix it, then write directly
                string newContent = File.ReadAllText(iniPath + ".new.ini");
                // Remove unique suffix globally (all occurrences, not just last)
                string pattern = @"((\r\n|\r|\n)\[END [^\]]+\])";
                RegexOptions options = RegexOptions.Multiline | RegexOptions.Singleline;
                // Every [END <suffix>] header is rewritten as [END], which undoes the GUID
                // tagging. This includes the END sections added above.
                newContent = Regex.Replace(newContent, pattern, @"[END]", options);

                // The real startup.cfg is overwritten only here, with the restored text. The
                // .new.ini file serves only to get the serialized INI as a string.
                File.WriteAllText(iniPath, newContent);

                // Cleanup: delete the temp file
                File.Delete(iniPath + ".new.ini");

                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Writes the quoted loopback address, decimation 1, enable true and the port from the base
        /// class's UDPPort. CheckFields compares against these same strings, so a change here needs
        /// the matching change there.
        /// </summary>
        private void SetFields(KeyDataCollection telemetrydevice)
        {
            telemetrydevice["addr"] = "\"127.0.0.1\"";
            telemetrydevice["decimation"] = "1";
            telemetrydevice["enable"] = "true";
            telemetrydevice["port"] = UDPPort.ToString();
        }

        /// <summary>
        /// Returns GameNotFound when the file is missing, and NotInstalled when either block is
        /// missing or differs. Any exception while reading or parsing gives Error; only two
        /// matching blocks give Installed.
        /// </summary>
        public GameInstallStatus GetInstallStatus()
        {
            IniFileReader iniFileReader = new IniFileReader();

            iniFileReader.Parser.Configuration.AssigmentSpacer = " ";
            iniFileReader.Parser.Configuration.AllowDuplicateKeys = true;
            iniFileReader.Parser.Configuration.AllowDuplicateSections = true;
            IniData iniData = null;

            string iniPath = SteamInstallPath + @"\data\startup.cfg";

            if (FileOP.Exists(iniPath))
            {
                try
                {


                    string ini = File.ReadAllText(iniPath);

                    // Ugly hack to prevent dupes collision
                    while (ini.Contains("[END]"))
                    {
                        // Uses the same GUID tagging as ConfigureGame, so both methods see the
                        // same sections.
                        ini = ini.ReplaceLastOccurrence("[END]", string.Format("[END {0}]", Guid.NewGuid()));
                    }

                    iniData = iniFileReader.ReadData(ini);


                    var entries = iniData.Sections["KEY = telemetrydevice"];
                    if (entries == null)
                    {
                        return GameInstallStatus.NotInstalled;
                    }
                    else
                    {

                        var motioentries = iniData.Sections["KEY = motiondevice"];
                        if (motioentries == null)
                        {
                            return GameInstallStatus.NotInstalled;
                        }
                        else
                        {
                            bool telemetryOk = CheckFields(entries);
                            bool motionOk = CheckFields(motioentries);
                            if (telemetryOk && motionOk)
                            {
                                return GameInstallStatus.Installed;
                            }
                            else
                            {
                                return GameInstallStatus.NotInstalled;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    return GameInstallStatus.Error;
                }
            }
            else
            {
                return GameInstallStatus.GameNotFound;
            }
        }

        /// <summary>
        /// Comparison is exact and ordinal, so a decimation of "2" or an enable of "True" makes
        /// this return false.
        /// </summary>
        private bool CheckFields(KeyDataCollection telemetrydevice)
        {
            if (telemetrydevice["addr"] != "\"127.0.0.1\"")
            {
                return false;
            }

            if (telemetrydevice["decimation"] != "1")
            {
                return false;
            }

            if (telemetrydevice["enable"] != "true")
            {
                return false;
            }

            if (telemetrydevice["port"] != UDPPort.ToString())
            {
                return false;
            }

            return true;
        }
    }
}
