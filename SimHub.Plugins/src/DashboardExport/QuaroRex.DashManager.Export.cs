/*
 * Packages a dashboard's folder into a zip file at the given path, after deleting any existing
 * file there. The folder is the parent of the dashboard item's Path. Without encryption that
 * folder is zipped as it is. With encryption it is first copied into a uniquely named temporary
 * folder, EncryptDashboardFiles rewrites files in the copy, and the copy is zipped, so the source
 * folder is left unchanged. Both paths skip entries whose path contains "_backups\" in any letter
 * case, and the temporary folder is removed in a finally block.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DashboardExport
{
    internal static class DashboardExporter
    {
        public static void Export(GraphicalDashItem item, string filename, bool encrypted)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException(nameof(filename));
            }

            // A null result or a missing folder stops the export before the target file is
            // deleted.
            var directory = Path.GetDirectoryName(item.Path);
            if (directory == null || !Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException($"Dashboard directory not found: {directory}");
            }

            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            if (!encrypted)
            {
                // The predicate lowercases each path before checking, so "_Backups\" and
                // "_BACKUPS\" are excluded as well.
                ZipHelper.CreateFromDirectory(directory, filename, CompressionLevel.Optimal, true, System.Text.Encoding.UTF8, s => !s.ToLower().Contains(@"_backups\"));
                return;
            }

            // TrimEnd is needed because Path.GetFileName returns an empty string for a path that
            // ends in a separator. For example, "D:\Dash\MyDash\" gives "MyDash".
            var dashboardFolderName = Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            var tempRoot = Path.Combine(Path.GetTempPath(), $"simhub_export_{Guid.NewGuid():N}");
            // The copy sits one level below tempRoot so that it keeps the dashboard's own folder
            // name.
            var tempDashboardDir = Path.Combine(tempRoot, dashboardFolderName);

            try
            {
                CopyDirectoryRecursive(directory, tempDashboardDir);
                EncryptDashboardFiles(tempDashboardDir);
                ZipHelper.CreateFromDirectory(tempDashboardDir, filename, CompressionLevel.Optimal, true, System.Text.Encoding.UTF8, s => !s.ToLower().Contains(@"_backups\"));
            }
            finally
            {
                TryDeleteDirectory(tempRoot);
            }
        }

        /// <summary>
        /// Walks the temporary copy and selects every .djson and .djson.carclasses file at any
        /// depth, matching the extension case-insensitively. It also selects the top-level .js
        /// files of every folder named JavascriptExtensions at any depth. Each file is read as
        /// UTF-8 and passed, with its own path, to WriteEncryptedFile. A file that throws is
        /// skipped and the loop goes on.
        /// </summary>
        private static void EncryptDashboardFiles(string root)
        {
            var dashboardFiles = Directory.GetFiles(root, "*.*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".djson", StringComparison.OrdinalIgnoreCase)
                            || f.EndsWith(".djson.carclasses", StringComparison.OrdinalIgnoreCase))
                .ToList();

            foreach (var file in dashboardFiles)
            {
                try
                {
                    var content = File.ReadAllText(file, System.Text.Encoding.UTF8);
                    DashboardFileEncryption.WriteEncryptedFile(file, content);
                }
                catch (Exception)
                {
                    // Keep export flowing for locked files even in encrypted mode.
                }
            }

            var extensionDirs = Directory.GetDirectories(root, "JavascriptExtensions", SearchOption.AllDirectories);
            foreach (var extensionDir in extensionDirs)
            {
                var jsFiles = Directory.GetFiles(extensionDir, "*.js", SearchOption.TopDirectoryOnly);
                foreach (var jsFile in jsFiles)
                {
                    try
                    {
                        var jsContent = File.ReadAllText(jsFile, System.Text.Encoding.UTF8);
                        DashboardFileEncryption.WriteEncryptedFile(jsFile, jsContent);
                    }
                    catch (Exception)
                    {
                        // Ignore individual extension file failures in encrypted mode to complete export.
                    }
                }
            }
        }

        /// <summary>
        /// Copies this folder's files, overwriting existing ones, and then recurses into each
        /// subfolder. _backups folders are copied too, because the filter applies only when
        /// zipping.
        /// </summary>
        private static void CopyDirectoryRecursive(string sourceDir, string destinationDir)
        {
            Directory.CreateDirectory(destinationDir);

            foreach (var filePath in Directory.GetFiles(sourceDir))
            {
                var fileName = Path.GetFileName(filePath);
                var destination = Path.Combine(destinationDir, fileName);
                File.Copy(filePath, destination, true);
            }

            foreach (var subDir in Directory.GetDirectories(sourceDir))
            {
                var dirName = Path.GetFileName(subDir);
                var destinationSubDir = Path.Combine(destinationDir, dirName);
                CopyDirectoryRecursive(subDir, destinationSubDir);
            }
        }

        /// <summary>
        /// Swallowing every exception means a cleanup failure can neither replace an exception
        /// thrown in Export's try block nor fail an export that has already succeeded.
        /// </summary>
        private static void TryDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch
            {
                // best effort cleanup of temp export folder
            }
        }
    }
}
