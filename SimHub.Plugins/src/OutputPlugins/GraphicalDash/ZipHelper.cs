/*
 * Builds a zip archive from every file under a directory tree and lets a caller-supplied predicate
 * choose which files go in. Entry names are computed for all files up front by cutting off the
 * source folder prefix, and the loop then pairs each kept file with its name by index.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    // Class required since the dotnet framework implementation completely exclude folders containing dot in their name...
    // https://www.oipapio.com/question-2994999
    public static class ZipHelper
    {
        public static void CreateFromDirectory(string sourceDirectoryName, string destinationArchiveFileName, CompressionLevel compressionLevel, bool includeBaseDirectory, Encoding entryNameEncoding, Predicate<string> filter)
        {
            // Empty strings are rejected with ArgumentNullException, just as null is.
            if (string.IsNullOrEmpty(sourceDirectoryName))
                throw new ArgumentNullException("sourceDirectoryName");

            if (string.IsNullOrEmpty(destinationArchiveFileName))
                throw new ArgumentNullException("destinationArchiveFileName");

            // CUSTOMISATION
            var filesToCompress = Directory.GetFiles(sourceDirectoryName, "*", SearchOption.AllDirectories);
            var entryNames = GetEntryNames(filesToCompress, sourceDirectoryName, includeBaseDirectory);

            using (FileStream zipFileToOpen = new FileStream(destinationArchiveFileName, FileMode.Create))
            using (var archive = new ZipArchive(zipFileToOpen, ZipArchiveMode.Create))
            {
                for (int i = 0; i < filesToCompress.Length; i++)
                {
                    // The filter receives the full file path. Skipped files still have an entry
                    // name computed, which keeps the two arrays aligned by index.
                    if (filter(filesToCompress[i]))
                    {
                        ZipFileExtensions.CreateEntryFromFile(archive, filesToCompress[i], entryNames[i], compressionLevel);
                    }
                }
            }
            // CUSTOMISATION
        }

        private static string[] GetEntryNames(string[] names, string sourceFolder, bool includeBaseName)
        {
            if (names == null || names.Length == 0)
                return new string[0];

            // With the base name included, the prefix that gets cut is the parent folder, so
            // entries keep the folder's own name. For example, with C:\data\dash and the file
            // C:\data\dash\a.png, the entry becomes dash\a.png instead of a.png.
            if (includeBaseName)
                sourceFolder = Path.GetDirectoryName(sourceFolder);

            int length = string.IsNullOrEmpty(sourceFolder) ? 0 : sourceFolder.Length;

            // Adds one to skip the separator after the prefix when the folder has no trailing one.
            // For example, C:\data has length 7, so the cut is at 8 and leaves dash\a.png.
            if (length > 0 && sourceFolder[length - 1] != Path.DirectorySeparatorChar && sourceFolder[length - 1] != Path.AltDirectorySeparatorChar)
                ++length;

            var result = new string[names.Length];
            for (int i = 0; i < names.Length; ++i)
                result[i] = names[i].Substring(length);

            return result;
        }
    }
}
