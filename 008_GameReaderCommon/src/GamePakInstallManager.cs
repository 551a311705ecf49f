using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace GameReaderCommon
{
    /// <summary>
    /// Installs a game plugin shipped as a "pak": a zip archive whose files are copied, with their
    /// folders, into the game's install folder. The game counts as installed when every file of
    /// the pak stands there with the same content.
    /// </summary>
    public class GamePakInstallManager : GameInstallManagerBase, IGameInstallManager
    {
        public GamePakInstallManager(string pakPath)
        {
            PakPath = pakPath;
        }

        private string PakPath { get; }

        /// <summary>
        /// A package the plugin also needs, if any.
        /// </summary>
        public string PackageName { get; set; }

        public virtual Task<bool> ConfigureGame()
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(SteamInstallPath) || !Directory.Exists(SteamInstallPath) || !File.Exists(PakPath))
                {
                    return false;
                }
                try
                {
                    using (var archive = ZipFile.OpenRead(PakPath))
                    {
                        foreach (var entry in archive.Entries.Where(i => !string.IsNullOrEmpty(i.Name)))
                        {
                            var target = GetTargetPath(entry);
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Error("Could not install " + PakPath + " into " + SteamInstallPath + " : " + ex);
                    return false;
                }
            });
        }

        public virtual GameInstallStatus GetInstallStatus()
        {
            if (string.IsNullOrEmpty(SteamInstallPath) || !Directory.Exists(SteamInstallPath))
            {
                return GameInstallStatus.GameNotDetected;
            }
            if (!File.Exists(PakPath))
            {
                return GameInstallStatus.GameDetectionError;
            }
            using (var archive = ZipFile.OpenRead(PakPath))
            {
                foreach (var entry in archive.Entries.Where(i => !string.IsNullOrEmpty(i.Name)))
                {
                    var target = GetTargetPath(entry);
                    if (!File.Exists(target) || !SameContent(entry, target))
                    {
                        return GameInstallStatus.NotInstalled;
                    }
                }
            }
            return GameInstallStatus.Installed;
        }

        private string GetTargetPath(ZipArchiveEntry entry)
        {
            var parts = entry.FullName.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return Path.Combine(new[] { SteamInstallPath }.Concat(parts).ToArray());
        }

        private static bool SameContent(ZipArchiveEntry entry, string file)
        {
            if (new FileInfo(file).Length != entry.Length)
            {
                return false;
            }
            using (var expected = entry.Open())
            using (var actual = File.OpenRead(file))
            {
                int a, b;
                do
                {
                    a = expected.ReadByte();
                    b = actual.ReadByte();
                    if (a != b) return false;
                } while (a != -1);
            }
            return true;
        }
    }
}
