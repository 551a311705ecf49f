using GameReaderCommon;

using InSimDotNet;
using InSimDotNet.Out;
using InSimDotNet.Packets;

using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace LFSReader
{
    /// <summary>
    /// Installer for Live for Speed. It edits cfg.txt for OutGauge and OutSim and adds an InSim
    /// line to autoexec.lfs.
    /// </summary>
    public class LFSManagerInstaller : GameInstallManagerBase, IGameInstallManager
    {

        /// <summary>
        /// Replaces only the first line starting with prefix, otherwise appends. Later duplicate
        /// lines are left untouched.
        /// </summary>
        public void Require(List<string> lines, string prefix, string actualValue)
        {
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
        public Task<bool> ConfigureGame()
        {
            var cfgFilePath = GetConfigfilePath();
            // With no registry install the path is null, File.Exists returns false, and false is
            // returned.
            if (File.Exists(cfgFilePath))
            {
                var lines = File.ReadAllLines(cfgFilePath).ToList();

                Require(lines, "OutGauge Mode", "OutGauge Mode 2");
                Require(lines, "OutGauge Delay", "OutGauge Delay 1");
                Require(lines, "OutGauge IP", "OutGauge IP 127.0.0.1");
                // OutGauge uses UDPPort and OutSim uses UDPPort + 1. For example 20777 and 20778.
                // GetInstallStatus expects the same pair.
                Require(lines, "OutGauge Port", "OutGauge Port " + UDPPort);
                Require(lines, "OutGauge ID", "OutGauge ID 0");

                Require(lines, "OutSim Mode", "OutSim Mode 1");
                Require(lines, "OutSim Delay", "OutSim Delay 1");
                Require(lines, "OutSim IP", "OutSim IP 127.0.0.1");
                Require(lines, "OutSim Port", "OutSim Port " + (UDPPort + 1));
                // The option value is written and checked as the literal text "1ff".
                Require(lines, "OutSim Opts", "OutSim Opts 1ff");
                Require(lines, "OutSim ID", "OutSim ID 0");

                File.WriteAllLines(cfgFilePath, lines);

                var autoexec = File.ReadAllLines(GetAutoexecfilePath()).ToList();
                // Prefix equals the full line, so running this again adds no duplicates.
                Require(autoexec, "/say /insim 29999", "/say /insim 29999");

                File.WriteAllLines(GetAutoexecfilePath(), autoexec);

                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                string cfgFilePath = GetConfigfilePath();
                if (File.Exists(cfgFilePath) && File.Exists(GetAutoexecfilePath()))
                {
                    var autoexec = File.ReadAllLines(GetAutoexecfilePath());

                    var cfg = File.ReadAllText(cfgFilePath);
                    // Each setting must appear somewhere in cfg.txt as text. Autoexec lines are
                    // compared after trimming.
                    if (true
                        && cfg.Contains("OutGauge Mode 2")
                        && cfg.Contains("OutGauge Port " + UDPPort)
                        && cfg.Contains("OutGauge IP 127.0.0.1")
                        && cfg.Contains("OutGauge Delay 1")

                        && cfg.Contains("OutSim Mode 1")
                        && cfg.Contains("OutSim Delay 1")
                        && cfg.Contains("OutSim IP 127.0.0.1")
                        && cfg.Contains("OutSim Port " + (UDPPort + 1))
                        && cfg.Contains("OutSim ID 0")
                        && cfg.Contains("OutSim Opts 1ff")

                        && autoexec.Any(i => i.Trim() == "/say /insim 29999")
                        )
                        return GameInstallStatus.Installed;
                    return GameInstallStatus.WrongConfiguration;
                }
                return GameInstallStatus.GameNotDetected;
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
                return GameInstallStatus.GameDetectionError;
            }
        }


        private static string GetConfigfilePath()
        {
            var installPAth = GetInstallPAth();
            if(installPAth == null) return null;
            return Path.Combine(installPAth, "cfg.txt");
        }
        private static string GetAutoexecfilePath()
        {
            var installPAth = GetInstallPAth();
            if (installPAth == null) return null;
            return Path.Combine(installPAth, "data\\script\\autoexec.lfs");
        }

        /// <summary>
        /// Reads the default value of the install key and falls back to the "(2)" key. Returns null
        /// if neither exists.
        /// </summary>
        private static string GetInstallPAth()
        {
            var typeof_reg = Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed");
            var value = (typeof_reg?.GetValue(null) as string);

            if (value == null)
            {
                typeof_reg = Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed (2)");
                value = (typeof_reg?.GetValue(null) as string);
            }

            return value;
        }
    }
}
