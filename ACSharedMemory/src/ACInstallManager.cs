/*
 * Extends the package installer for Assetto Corsa so that the game counts as set up only when the
 * user's python.ini enables the SIMHUB app. GetInstallStatus trusts the base check first and then
 * inspects the [SIMHUB] section. ConfigureGame runs the base setup and, on success, writes
 * ACTIVE=1 into that file. Both use one static INI reader whose spacer setting removes spaces
 * around "=".
 */
using GameReaderCommon;

using IniParser;

using IniParser.Model;

using ACToolsUtilities.Serialisation;

using System;

using System.Windows;

using System.Threading.Tasks;
using System.IO;

namespace ACSharedMemory
{
    public class ACInstallManager : GamePakInstallManager
    {
        /// <summary>
        /// Shared by every instance. Each constructor call sets the same spacer setting on it
        /// again.
        /// </summary>
        static IniFileReader parser = new IniFileReader();

        private string configfile;
        public ACInstallManager() : base(@"_Addons\GamePlugins\AssettoCorsa\install.pak")
        {
            parser.Parser.Configuration.AssigmentSpacer = "";
            configfile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Assetto Corsa", "cfg", "python.ini");

        }

        /// <summary>
        /// A base status of Installed is downgraded to NotInstalled when python.ini is missing or
        /// lacks [SIMHUB] ACTIVE=1. Spaces around the value are trimmed before comparing. Any other
        /// base status is returned unchanged.
        /// </summary>
        public override GameInstallStatus GetInstallStatus()
        {
            var status = base.GetInstallStatus();
            if (status == GameInstallStatus.Installed)
            {
                if(!File.Exists(configfile))
                    return GameInstallStatus.NotInstalled;

                var data = parser.SafeReadFile(configfile);
                if (data.Sections.ContainsSection("SIMHUB") && data.Sections["SIMHUB"].ContainsKey("ACTIVE"))
                    if (data.Sections["SIMHUB"]["ACTIVE"]?.Trim() == "1")
                        return GameInstallStatus.Installed;

                return GameInstallStatus.NotInstalled;
            }
            return status;
        }

        public async override Task<bool> ConfigureGame()
        {
            if (! await base.ConfigureGame()) return false;

            // activate SIMHUB plugin on python.ini
            var data = new IniData();

            data.Configuration.AssigmentSpacer = "";
            // An existing file is loaded first so its other sections and keys are written back
            // unchanged.
            if (File.Exists(configfile))
            {
                data = parser.SafeReadFile(configfile);
            }
            if (!data.Sections.ContainsSection("SIMHUB"))
                data.Sections.AddSection("SIMHUB");

            data.Sections["SIMHUB"]["ACTIVE"] = "1";

            // The cfg folder may not exist yet on a fresh profile, and saving would fail without
            // it.
            Directory.CreateDirectory(Path.GetDirectoryName(configfile));

            parser.SaveFile(configfile, data);
            return true;

        }
    }
}
