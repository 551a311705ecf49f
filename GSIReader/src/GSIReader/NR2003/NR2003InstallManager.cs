/*
 * Sets up and reports NR2003 support through the SimHub package manager: ConfigureGame installs
 * the SimHub.NR2003 package, and GetInstallStatus reports Configured only while that package is
 * installed.
 */
using GameReaderCommon;
using SimHub.PackageManager;
using System.Threading.Tasks;

namespace GSIReader.NR2003
{
    public class NR2003InstallManager : GameInstallManagerBase, IGameInstallManager
    {
        public async Task<bool> ConfigureGame()
        {
            return await new SimHubPackageManager().Install("SimHub.NR2003", false, false);
        }

        public GameInstallStatus GetInstallStatus()
        {
            if (!new SimHubPackageManager().IsInstalled("SimHub.NR2003"))
                return GameInstallStatus.NotConfigured;

            return GameInstallStatus.Configured;
        }
    }
}
