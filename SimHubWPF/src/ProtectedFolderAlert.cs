using static SimHub.Plugins.Configuration;
using System;
using System.IO;
using ToastNotifications;
using ToastNotifications.Position;

namespace SimHubWPF
{
    public static class ProtectedFolderAlert
    {
        public static bool IsFolderProtectionEnabled { get; private set; } = false;

        /// <summary>
        /// Sets IsFolderProtectionEnabled when the documents folder cannot be written to; any
        /// exception counts as blocked.
        /// </summary>
        public static void RunDetection()
        {
            try
            {
                string myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string simhubDataFolderPath = Path.Combine(myDocsPath, "SimHub");
                string versionFilePath = Path.Combine(simhubDataFolderPath, "SimHubVersion.txt");

                // Ensure the SimHub data folder exists (idempotent, cheap)
                Directory.CreateDirectory(simhubDataFolderPath);

                // CreateDirectory can return without throwing while the folder is still absent, so
                // existence is checked again.
                if (!Directory.Exists(simhubDataFolderPath))
                {
                    // Folder was created and still doesn't exist - likely blocked
                    IsFolderProtectionEnabled = true;
                    return;
                }

                // Replace any existing version file
                if (File.Exists(versionFilePath))
                {

                    // Move existing file to .bak
                    File.Move(versionFilePath, versionFilePath + ".bak");
                   
                    // Delete the backup
                    File.Delete(versionFilePath + ".bak");
                    
                } 
                
                File.WriteAllText(versionFilePath, SimHubVersion.GetVersionAsString());
                // A write that returns without an error but leaves no file is also treated as
                // blocked.
                if (!File.Exists(versionFilePath))
                {
                    IsFolderProtectionEnabled = true;
                }
            }
            catch (Exception)
            {
                // If we can't write to Documents folder, it's likely blocked
                IsFolderProtectionEnabled = true;
            }
        }
    }
}
