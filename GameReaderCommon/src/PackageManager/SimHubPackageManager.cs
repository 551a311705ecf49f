using GameReaderCommon;
using System;
using System.IO;
using System.Threading.Tasks;

namespace SimHub.PackageManager
{
    /// <summary>
    /// Installs the program's add-on packages (game plugins, tool chains). A package is a pak (see
    /// PakInstaller) named after the package in PackagesFolder; installing unpacks it into
    /// InstallFolder, and a package counts as installed while every one of its files stands there
    /// with the same content. Both folders are relative to the working directory, as the callers'
    /// add-on paths are.
    /// </summary>
    public class SimHubPackageManager
    {
        public string PackagesFolder { get; } = @"_Addons\Packages";

        public string InstallFolder { get; } = ".";

        /// <summary>
        /// False when the package is missing or cannot be unpacked. An installed package is only
        /// unpacked again when reinstall is set; showProgress is not used (there is no progress
        /// window here).
        /// </summary>
        public Task<bool> Install(string packageName, bool reinstall, bool showProgress)
        {
            return Task.Run(() =>
            {
                var pakPath = GetPackagePath(packageName);
                if (!File.Exists(pakPath))
                {
                    SimHub.Logging.Current.Error("Package " + packageName + " not found in " + Path.GetFullPath(PackagesFolder));
                    return false;
                }
                var installer = new PakInstaller(pakPath, Path.GetFullPath(InstallFolder));
                if (!reinstall && installer.IsValid())
                {
                    return true;
                }
                try
                {
                    installer.Install();
                    return true;
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Error("Could not install package " + packageName + " : " + ex);
                    return false;
                }
            });
        }

        public bool IsInstalled(string packageName)
        {
            return new PakInstaller(GetPackagePath(packageName), Path.GetFullPath(InstallFolder)).IsValid();
        }

        private string GetPackagePath(string packageName)
        {
            return Path.Combine(PackagesFolder, packageName + ".pak");
        }
    }
}
