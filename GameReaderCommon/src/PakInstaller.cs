using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace GameReaderCommon
{
    /// <summary>
    /// Unpacks a plugin "pak" (a zip archive) into a target folder, keeping its folders, and checks
    /// that every file of the pak stands there with the same content.
    /// </summary>
    public class PakInstaller
    {
        public PakInstaller(string pakPath, string targetFolder)
        {
            PakPath = pakPath;
            TargetFolder = targetFolder;
        }

        public string PakPath { get; }

        public string TargetFolder { get; }

        public void Install()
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
        }

        /// <summary>
        /// False when the pak or the target folder is missing, or a file differs or is absent.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(TargetFolder) || !Directory.Exists(TargetFolder) || !File.Exists(PakPath))
            {
                return false;
            }
            using (var archive = ZipFile.OpenRead(PakPath))
            {
                foreach (var entry in archive.Entries.Where(i => !string.IsNullOrEmpty(i.Name)))
                {
                    var target = GetTargetPath(entry);
                    if (!File.Exists(target))
                    {
                        return false;
                    }
                    using (var source = entry.Open())
                    using (var ms = new MemoryStream())
                    {
                        source.CopyTo(ms);
                        if (!ms.ToArray().SequenceEqual(File.ReadAllBytes(target)))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private string GetTargetPath(ZipArchiveEntry entry)
        {
            var root = Path.GetFullPath(TargetFolder);
            var target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar)));
            // Entries may not climb out of the target folder.
            if (!target.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Pak entry outside the target folder: " + entry.FullName);
            }
            return target;
        }
    }
}
