/*
 * Points BeamNG.drive's OutGauge output at this plugin's UDP port by editing the game's cloud
 * settings ini under the user's Documents folder, and reports whether those settings are in place.
 * ConfigureGame overwrites or appends the two outgauge keys, and GetInstallStatus searches the
 * saved text for the same lines, so both methods must build identical key text.
 */
using GameReaderCommon;
using System;
using System.IO;
using System.Linq;

namespace LFSReader
{
    public class BeamNgManagerInstaller : GameInstallManagerBase, IGameInstallManager
    {
        public bool ConfigureGame()
        {
            var configfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BeamNG.drive\\settings\\cloud\\game-settings-cloud.ini");
            // When the ini is missing, nothing is created and false is returned, so the game must
            // already have written its settings once.
            if (File.Exists(configfile))
            {

                var gameini = File.ReadAllLines(configfile).ToList();

                var portPrefix = "outgaugePort";
                string portString = "outgaugePort = " + UDPPort.ToString();
                bool setPort = false;

                var enabledPrefix = "outgaugeEnabled";
                string enableString = "outgaugeEnabled = true";
                bool setEnabled = false;

                for (int i = 0; i < gameini.Count; i++)
                {
                    // Every line starting with a key is overwritten, not just the first; a line
                    // with leading spaces does not match and is left as it is.
                    if (gameini[i].StartsWith(portPrefix))
                    {
                        gameini[i] = portString;
                        setPort = true;
                    }
                    if (gameini[i].StartsWith(enabledPrefix))
                    {
                        gameini[i] = enableString;
                        setEnabled = true;
                    }
                }

                // Keys absent from the file are appended at the end, e.g. port 4444 adds the line
                // outgaugePort = 4444.
                if (!setPort)
                    gameini.Add(portString);

                if (!setEnabled)
                    gameini.Add(enableString);

                File.WriteAllLines(configfile, gameini);
                return true;
            }
            return false;
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                var configfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BeamNG.drive\\settings\\cloud\\game-settings-cloud.ini");

                if (File.Exists(configfile))
                {
                    var content = File.ReadAllText(configfile);
                    // Requiring a carriage return right after each value makes the whole line
                    // match, so port 4444 is not taken as valid when the file holds 44445; a Valid
                    // result therefore depends on CRLF line endings.
                    return content.Contains("outgaugePort = " + UDPPort.ToString() + "\r") && content.Contains("outgaugeEnabled = true\r") ? GameInstallStatus.Valid : GameInstallStatus.NotConfigured;
                }
                return GameInstallStatus.NotInstalled;
            }
            catch (Exception ex)
            {
                // Any read error is logged and reported as IncompatibleVersion instead of being
                // thrown.
                SimHub.Logging.Current.Error(ex.ToString());
            }
            return GameInstallStatus.IncompatibleVersion;
        }
    }
}
