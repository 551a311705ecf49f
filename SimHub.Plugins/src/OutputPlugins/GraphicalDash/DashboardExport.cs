using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Implements a safe export of a dashboard as a .zip archive.
    /// When encrypting, the export is created from a temporary copy of the
    /// on-disk dashboard directory. JSON files (*.djson, *.djson.carclasses)
    /// and JavascriptExtensions scripts are encrypted in the copy, and then the
    /// copied directory is compressed. The original dashboard files are never modified.
    /// </summary>
    internal static class DashboardExport
    {
        /// <summary>
        /// Exports the given dashboard as a .zip archive to the specified file.
        /// </summary>
        /// <param name="item">Graphical dash item to export.</param>
        /// <param name="filename">Destination .zip file.</param>
        /// <param name="encrypted">Whether JSON and script files should be encrypted in export.</param>
        public static void Export(global::SimHub.Plugins.OutputPlugins.GraphicalDash.GraphicalDashItem item, string filename, bool encrypted)
        {
            // Throws on null item or blank filename; throws DirectoryNotFoundException if the
            // item's folder is missing.
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException(nameof(filename));
            }

            // Determine dashboard root directory from the item's path
            string dashboardRoot = Path.GetDirectoryName(item.Path);

            // GetDirectoryName returns null for a root path or a null Path.
            if (dashboardRoot == null || !Directory.Exists(dashboardRoot))
            {
                throw new DirectoryNotFoundException("Dashboard directory not found: " + dashboardRoot);
            }

            // Replace any existing archive
            if (File.Exists(filename))
            {
                // Any existing archive at the target path is deleted before creation even starts,
                // so a failed export leaves no archive.
                File.Delete(filename);
            }

            if (!encrypted)
            {
                // Simple case: compress as-is, no encryption and no temp copy
                ZipHelper.CreateFromDirectory(
                    dashboardRoot,
                    filename,
                    CompressionLevel.Optimal,
                    includeBaseDirectory: true,
                    entryNameEncoding: Encoding.UTF8,
                    filter: s => !s.ToLower().Contains("_backups\\"));
                // The predicate receives entry paths; only paths containing "_backups\" are meant
                // to be left out. It relies on a backslash separator and a lowercase comparison.
                return;
            }

            // We do encrypt, so work with a temporary copy of the dashboard
            string directoryName = Path.GetFileName(dashboardRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            // A fresh GUID folder per export keeps concurrent exports from colliding.
            string tempRoot = Path.Combine(Path.GetTempPath(), "simhub_export_" + Guid.NewGuid().ToString("N"));
            string targetRootDir = Path.Combine(tempRoot, directoryName);

            // The temp copy is deleted even if copying, encryption or zipping throws.
            try {
                // Copy the dashboard directory contents into the temp directory
                CopyDirectoryRecursive(dashboardRoot, targetRootDir);
                //Encrypt files in the temporary copy only
                EncryptDashboardFiles(targetRootDir);

                // Create final archive from the encrypted files in the temp copy
                ZipHelper.CreateFromDirectory(
                    targetRootDir,
                    filename,
                    CompressionLevel.Optimal,
                    includeBaseDirectory: true,
                    entryNameEncoding: Encoding.UTF8,
                    filter: s => !s.ToLower().Contains("_backups\\"));
            }
            finally
            {
                // Clean up temp directory
                TryDeleteDirectory(tempRoot);
            }
        }

        /// <summary>
        /// Overwrites files in place, so it must only run on the temp copy. A file that fails to
        /// read or encrypt is left as plain text in the copy and is still zipped.
        /// </summary>
        private static void EncryptDashboardFiles(string root)
        {
            // Encrypt .djson and .djson.carclasses in the dashboard directory and subdirectories
            var jsonFiles = Directory
                .GetFiles(root, "*.*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".djson", StringComparison.OrdinalIgnoreCase)
                         || f.EndsWith(".djson.carclasses", StringComparison.OrdinalIgnoreCase))
                .ToList();

            foreach (string file in jsonFiles)
            {
                try
                {
                    string json = File.ReadAllText(file, Encoding.UTF8);
                    // Overwrite the file in the temp copy with encrypted content
                    global::SimHub.Plugins.OutputPlugins.GraphicalDash.EncryptionHelper.WriteEncryptedFile(file, json);
                }
                catch (Exception)
                {
                    // Ignore I/O issues for this file
                }
            }

            // Encrypt JavaScriptExtensions files
            foreach (string jsDir in Directory.GetDirectories(root, "JavascriptExtensions", SearchOption.AllDirectories))
            {
                foreach (string file in Directory.GetFiles(jsDir, "*.js", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        string js = File.ReadAllText(file, Encoding.UTF8);
                        // Overwrite the file in the temp copy with encrypted content
                        global::SimHub.Plugins.OutputPlugins.GraphicalDash.EncryptionHelper.WriteEncryptedFile(file, js);
                    }
                    catch (Exception)
                    {
                        // Ignore I/O issues for this file
                    }
                }
            }
        }

        /// <summary>
        /// Existing destination files are overwritten; empty subfolders are recreated too.
        /// </summary>
        private static void CopyDirectoryRecursive(string sourceDir, string destinationDir)
        {
            Directory.CreateDirectory(destinationDir);

            // Copy files
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string destFile = Path.Combine(destinationDir, Path.GetFileName(file));
                File.Copy(file, destFile, overwrite: true);
            }

            // Copy subdirectories
            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                string destSubDir = Path.Combine(destinationDir, Path.GetFileName(subDir));
                CopyDirectoryRecursive(subDir, destSubDir);
            }
        }

        /// <summary>
        /// Failures are swallowed so cleanup never masks the export's own exception; a locked temp
        /// folder may remain.
        /// </summary>
        private static void TryDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive: true);
                }
            }
            catch
            {
            }
        }
    }
}
