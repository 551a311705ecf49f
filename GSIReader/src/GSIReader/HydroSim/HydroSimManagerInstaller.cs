/*
 * Checks and enables HydroSim's shared memory API through a settings.xml file under a Windows
 * known folder. GetInstallStatus reads the SharedMemoryAPI flag inside the general element, and
 * ConfigureGame writes it as true. Both find the file through SHGetKnownFolderPath.
 */
using GameReaderCommon;
using static SimHub.Logging;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GSIReader.HydroSim
{
    public class HydroSimManagerInstaller : GameInstallManagerBase
    {
        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        public Task<bool> ConfigureGame()
        {
            var settingsFilePath = GetConfigfilePath();

            if (!File.Exists(settingsFilePath))
            {
                return Task.FromResult(false);
            }

            // Only the first general element and its first SharedMemoryAPI descendant are used.
            // Errors while loading or saving the XML are not caught here, so they escape as
            // exceptions.
            var settingsDoc = XDocument.Load(settingsFilePath);
            var apiSettingEle = settingsDoc.Descendants("general")?.FirstOrDefault()?.Descendants("SharedMemoryAPI")?.FirstOrDefault();
            if (apiSettingEle == null)
            {
                return Task.FromResult(false);
            }

            // The existing value is overwritten with "true", and the whole document is saved back
            // to the same path.
            apiSettingEle.Value = "true";
            settingsDoc.Save(settingsFilePath);

            return Task.FromResult(true);
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                var settingsFilePath = GetConfigfilePath();

                if (!File.Exists(settingsFilePath))
                {
                    return GameInstallStatus.NotInstalled;
                }

                var settingsDoc = XDocument.Load(settingsFilePath);
                var apiSettingEle = settingsDoc.Descendants("general")?.FirstOrDefault()?.Descendants("SharedMemoryAPI")?.FirstOrDefault()?.Value;
                // Case is ignored, so "True" counts as enabled. A missing element or any other
                // text gives NotConfigured.
                var isApiEnabled = apiSettingEle?.Equals("true", StringComparison.InvariantCultureIgnoreCase) ?? false;

                return isApiEnabled ? GameInstallStatus.ConfiguredOk : GameInstallStatus.NotConfigured;
            }
            catch (Exception ex)
            {
                // Any failure, including a bad XML file or a failed folder lookup, is logged and
                // reported as UnknownError.
                Current.Error(ex.ToString());
                return GameInstallStatus.UnknownError;
            }
        }

        private string GetConfigfilePath()
        {
            var folderID = new Guid("A520A1A4-1780-4FF6-BD18-167343C5AF16");
            // The result is the known folder path followed by HydroSim\HydroSim\settings.xml.
            return Path.Combine(GetKnownFolderPath(folderID), "HydroSim", "HydroSim", "settings.xml");
        }

        private string GetKnownFolderPath(Guid knownFolderId)
        {
            IntPtr pszPath = IntPtr.Zero;
            try
            {
                // A non-negative HRESULT means success. Any other value is turned into its
                // matching exception and thrown.
                int hr = SHGetKnownFolderPath(knownFolderId, 0, IntPtr.Zero, out pszPath);
                if (hr >= 0)
                    return Marshal.PtrToStringAuto(pszPath);

                throw Marshal.GetExceptionForHR(hr);
            }
            finally
            {
                // The shell allocates the returned string with the COM allocator, so it is freed
                // here whether the call succeeded or failed.
                if (pszPath != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pszPath);
            }
        }
    }
}
