using System;
using System.IO;
using System.Threading.Tasks;

namespace GameReaderCommon
{
    /// <summary>
    /// Installs a game plugin shipped as a "pak" (see PakInstaller) into the game's install folder.
    /// The game counts as installed when every file of the pak stands there with the same content.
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
                    new PakInstaller(PakPath, SteamInstallPath).Install();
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
            return new PakInstaller(PakPath, SteamInstallPath).IsValid() ? GameInstallStatus.Installed : GameInstallStatus.NotInstalled;
        }
    }
}
