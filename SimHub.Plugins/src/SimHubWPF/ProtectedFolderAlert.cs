/*
 * Detects whether writing to the user's Documents folder is blocked, by writing a version file
 * into a `SimHub` subfolder there. The result is kept in a static flag that the configuration
 * dialog reads on each refresh. The flag starts false, and detection only ever sets it to true.
 */
using SimHub.Plugins;
using System;
using System.IO;

namespace SimHubWPF
{
    public static class ProtectedFolderAlert
    {
        public static bool IsFolderProtectionEnabled { get; private set; } = false;

        public static void RunDetection()
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"SimHub");
                var tempFile = Path.Combine(folder, "SimHubVersion.txt");
                // `CreateDirectory` does nothing if the folder already exists. The `Exists` check
                // then catches the case where creation silently did not happen.
                Directory.CreateDirectory(folder);
                if (Directory.Exists(folder))
                {
                    // Delete the temp file, if it exists
                    if (File.Exists(tempFile))
                    {
                        // An existing file is renamed and then deleted before the fresh write. A
                        // failure in any of these steps lands in the catch and sets the flag.
                        File.Move(tempFile, $"{tempFile}.bak");
                        File.Delete($"{tempFile}.bak");
                    }
                    File.WriteAllText(tempFile, Configuration.SimHubVersion.GetVersionAsString());
                    // A write that reports no error but leaves no file also counts as blocked.
                    if (!File.Exists(tempFile))
                    {
                        IsFolderProtectionEnabled = true;
                    }
                }
                else
                {
                    IsFolderProtectionEnabled = true;
                }
            }
            catch (Exception ex)
            {
                IsFolderProtectionEnabled = true;
            }

        }

    }

}
