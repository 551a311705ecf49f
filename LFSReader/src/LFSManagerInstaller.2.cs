/*
 * Sets up Live for Speed to stream OutGauge and OutSim telemetry to this machine, and checks
 * whether that setup is present. The install folder comes from the default value of a current-user
 * registry key, and the paths to cfg.txt and the autoexec script are built from it. When no key
 * holds a path, both paths are null and the game counts as not installed. ConfigureGame edits both
 * files line by line through Require, and GetInstallStatus looks for the same setting text, so the
 * two lists must be kept in step.
 */
using GameReaderCommon;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LFSReader
{
    public class LFSManagerInstaller : GameInstallManagerBase, IGameInstallManager
    {
        /// <summary>
        /// configuration pur l'excecutable LFS
        /// </summary>
        /// <param name="lines">les lignes</param>
        /// <param name="prefix">le prefix recherché</param>
        /// <param name="actualValue">la valeur attendue</param>
        public void Require(List<string> lines, string prefix, string actualValue)
        {
            // Only the first line starting with the prefix is replaced before returning, so later
            // duplicates stay unchanged; with no match, the value is appended to the end.
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith(prefix))
                {
                    lines[i] = actualValue;
                    return;
                }
            }
            lines.Add(actualValue);
        }

        public bool ConfigureGame()
        {
            var configfile = GetConfigfilePath();
            // File.Exists returns false for a null path, so a missing registry entry ends here
            // with false.
            if (File.Exists(configfile))
            {
                var content = File.ReadAllLines(configfile).ToList();

                Require(content, "OutGauge Mode", "OutGauge Mode 2");
                Require(content, "OutGauge Delay", "OutGauge Delay 1");
                Require(content, "OutGauge IP", "OutGauge IP 127.0.0.1");
                Require(content, "OutGauge Port", "OutGauge Port " + UDPPort.ToString());
                Require(content, "OutGauge ID", "OutGauge ID 0");

                Require(content, "OutSim Mode", "OutSim Mode 1");
                Require(content, "OutSim Delay", "OutSim Delay 1");
                Require(content, "OutSim IP", "OutSim IP 127.0.0.1");
                // OutSim uses the port right after OutGauge, e.g. UDPPort 4444 puts OutGauge on
                // 4444 and OutSim on 4445.
                Require(content, "OutSim Port", "OutSim Port " + (UDPPort + 1).ToString());
                Require(content, "OutSim Opts", "OutSim Opts 1ff");
                Require(content, "OutSim ID", "OutSim ID 0");

                // cfg.txt is saved before the autoexec script is read and updated.
                File.WriteAllLines(configfile, content);

                var autoexecFileContent = File.ReadAllLines(GetAutoexecfilePath()).ToList();

                // The prefix and the value are the same text, so the InSim command is appended
                // only when no line already starts with it.
                Require(autoexecFileContent, "/say /insim 29999", "/say /insim 29999");
                File.WriteAllLines(GetAutoexecfilePath(), autoexecFileContent);

                return true;
            }
            return false;
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                var configfile = GetConfigfilePath();

                if (File.Exists(configfile) && File.Exists(GetAutoexecfilePath()))
                {
                    var autoexecLines = File.ReadAllLines(GetAutoexecfilePath());
                    var content = File.ReadAllText(configfile);
                    // Settings in cfg.txt are found by plain substring search over the whole file,
                    // while the autoexec check compares whole trimmed lines.
                    return true &&
                        content.Contains("OutGauge Mode 2") &&
                        content.Contains("OutGauge Port " + UDPPort) &&
                        content.Contains("OutGauge IP 127.0.0.1") &&
                        content.Contains("OutGauge Delay 1") &&

                        content.Contains("OutSim Mode 1") &&
                        content.Contains("OutSim Delay 1") &&
                        content.Contains("OutSim IP 127.0.0.1") &&
                        content.Contains("OutSim Port " + (UDPPort + 1)) &&
                        content.Contains("OutSim ID 0") &&
                        content.Contains("OutSim Opts 1ff") &&
                        autoexecLines.Any(i => i.Trim() == "/say /insim 29999") ? GameInstallStatus.Valid : GameInstallStatus.NotConfigured; ;
                }
                // Reached when the registry gives no path or either file is absent.
                return GameInstallStatus.NotInstalled;
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
            }
            return GameInstallStatus.IncompatibleVersion;
        }

        private static string GetConfigfilePath()
        {
            string installPath = GetInstallPAth();

            if (installPath == null)
                return null;

            return Path.Combine(installPath, "cfg.txt");
        }

        private static string GetAutoexecfilePath()
        {
            string installPath = GetInstallPAth();

            if (installPath == null)
                return null;

            return Path.Combine(installPath, "data\\script\\autoexec.lfs");
        }

        private static string GetInstallPAth()
        {


            // GetValue(null) reads the key's unnamed default value; the second key is tried only
            // when the first is missing or holds no string there.
            var rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed");
            var installPath = rk?.GetValue(null) as string;
            if (installPath == null)
            {
                rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed (2)");
                installPath = rk?.GetValue(null) as string;
            }
            return installPath;
        }
    }
}
