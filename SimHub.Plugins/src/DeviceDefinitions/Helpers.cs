/*
 * Manages device definition projects stored under three relative folders, User, Embedded and
 * Installed. Each of these holds one subfolder per project with a device.json descriptor and an
 * optional published.flag marker. Enumeration and loading deserialize each descriptor and then set
 * runtime state (directory, embedded, published, installed, locked) from where and how it was
 * found; encrypted device.def folders go through DeviceFilesVerification. Saving writes
 * device.json only when its JSON differs from disk. Export zips a project with its folder name as
 * the top-level entry, and import reverses that through a temp folder, asking the user before
 * replacing an existing project.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SimHub;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using TaltaZa;

namespace DeviceDefinitions {
    internal static class Helpers {
        // ---- Config constants ----
        private const string DescriptorFileName = "device.json";
        private const string PublishedFlagFileName = "published.flag";

        /// <summary>
        /// These paths are relative, so they resolve against the process working directory;
        /// EnumerateProjects creates all three when it runs.
        /// </summary>
        internal static readonly string userProjectsDir = Path.Combine("DevicesDefinitions", "User");  // Top-level path
        internal static readonly string embeddedProjectsDir = Path.Combine("DevicesDefinitions", "Embedded");  // Top-level path
        internal static readonly string installedProjectsDir = Path.Combine("DevicesDefinitions", "Installed");  // Top-level path

        /// <summary>
        /// Détecte si le descriptor actuel diffère du device.json sur disque.
        /// </summary>
        public static bool IsDescriptorChanged(DescriptorContent descriptor) {
            // A null descriptor, or one without a directory, reports no change.
            if (descriptor == null) return false;
            try {
                var dir = descriptor.Directory;
                if (string.IsNullOrWhiteSpace(dir)) return false;

                var firmwareFile = Path.Combine(dir, DescriptorFileName);
                var publishedFile = Path.Combine(dir, PublishedFlagFileName);

                if (!File.Exists(firmwareFile)) {
                    // If descriptor doesn't exist on disk, consider it changed (will be created on save)
                    return true;
                }

                // Both sides are parsed and compared with DeepEquals, so formatting and whitespace
                // differences alone do not count as a change.
                var memoryJson = descriptor.ToJson(false);
                var fileJson = File.ReadAllText(firmwareFile, Encoding.UTF8);

                // If file content equals memory content, nothing changed
                var memoryToken = Newtonsoft.Json.Linq.JToken.Parse(memoryJson);
                var fileToken = Newtonsoft.Json.Linq.JToken.Parse(fileJson);
                if (Newtonsoft.Json.Linq.JToken.DeepEquals(memoryToken, fileToken))
                    return false;

                return true;
            } catch (Exception ex) {
                // Any read or parse error, such as a malformed device.json, is logged and reported
                // as changed, so a save still goes ahead.
                Logging.Current.Error($"Error checking IsDescriptorChanged for '{descriptor?.Directory}': {ex}");
                // safe default: report changes
                return true;
            }
        }

        /// <summary>
        /// Énumère tous les descriptors disponibles (utilisateur root + dossiers embarqués).
        /// </summary>
        internal static IEnumerable<DescriptorContent> EnumerateProjects(bool includeUser = true, bool includeEmbedded = true, bool allowCrypted = false, bool includeInstalled = false) {

            // ensure root folders exist
            Directory.CreateDirectory(userProjectsDir);
            Directory.CreateDirectory(embeddedProjectsDir);
            Directory.CreateDirectory(installedProjectsDir);

            // user/root projects
            if (includeUser && Directory.Exists(userProjectsDir)) {
                // This method is an iterator, so the folders above are created and scanned only
                // when the caller starts enumerating, and results arrive in the order user,
                // embedded, installed.
                foreach (var d in EnumerateDir(userProjectsDir, isEmbeddedProject: false, allowCrypted: allowCrypted)) {
                    yield return d;
                }
            }

            // embedded projects
            if (includeEmbedded) {
                // This local copy shadows the static field of the same name and holds the same
                // value.
                var embeddedProjectsDir = Helpers.embeddedProjectsDir;
                if (Directory.Exists(embeddedProjectsDir)) {
                    foreach (var d in EnumerateDir(embeddedProjectsDir, isEmbeddedProject: true, allowCrypted: allowCrypted)) {
                        yield return d;
                    }
                }
            }

            // installed projects
            if (includeInstalled) {
                // Installed packs are marked IsInstalledPack and forced locked by EnumerateDir;
                // EnumerateDir also checks that the folder exists.
                foreach (var d in EnumerateDir(installedProjectsDir, isEmbeddedProject: false, allowCrypted: allowCrypted, isInstalledPack: true)) {
                    yield return d;
                }
            }
        }

        /// <summary>
        /// Énumère les sous-dossiers d'un dossier projets et extrait les descriptors.
        /// </summary>
        private static IEnumerable<DescriptorContent> EnumerateDir(string projectsDir, bool isEmbeddedProject, bool allowCrypted, bool isInstalledPack = false) {
            if (!Directory.Exists(projectsDir)) yield break;

            // Each immediate subfolder is one project, and deeper folders are not searched.
            foreach (var folder in Directory.GetDirectories(projectsDir)) {
                DescriptorContent d = null;
                try {
                    // unencrypted path
                    var descriptorPath = Path.Combine(folder, DescriptorFileName);
                    if (File.Exists(descriptorPath)) {
                        // A folder with device.json is read as plain JSON even when allowCrypted
                        // is true, and a null deserialization result skips the folder without
                        // logging.
                        d = TaltaZa.JsonExtensions.FromJsonFile<DescriptorContent>(descriptorPath);
                        if (d == null) continue;
                        d.Directory = folder;
                        d.IsEmbeddedProject = isEmbeddedProject;
                        d.IsPublished = File.Exists(Path.Combine(folder, PublishedFlagFileName));
                        d.IsInstalledPack = isInstalledPack;
                        // The OR-assignment keeps a lock already set in the JSON and adds one for
                        // installed packs; it never clears a lock.
                        d.IsLocked |= isInstalledPack;
                    }
                    // encrypted path: device.def
                    else if (allowCrypted && File.Exists(Path.Combine(folder, "device.def"))) {
                        // device.def is tried only when allowCrypted is set and no device.json
                        // exists; a failed load is logged and the folder is skipped.
                        if (DeviceFilesVerification.TryLoadDeviceJObject(folder, out JObject jobj, out string err)) {
                            d = jobj.ToObject<DescriptorContent>();
                            if (d == null) continue;
                            d.Directory = folder;
                            d.IsEmbeddedProject = isEmbeddedProject;
                            // Encrypted descriptors are always treated as published and locked,
                            // whatever their JSON says.
                            d.IsPublished = true;
                            d.IsInstalledPack = isInstalledPack;
                            d.IsLocked = true;
                        } else {
                            Logging.Current.Error($"Could not load encrypted descriptor in '{folder}': {err}");
                        }
                    }
                } catch (Exception ex) {
                    // Errors are caught per folder so one bad project does not stop the rest; the
                    // yield stays outside the try because C# forbids yield return inside a try
                    // that has a catch.
                    Logging.Current.Error($"Error while enumerating device folder '{folder}': {ex}");
                    d = null;
                }
                if (d != null) yield return d;
            }
        }

        /// <summary>
        /// Recharge un descriptor existant depuis son répertoire courant.
        /// </summary>
        public static DescriptorContent ReLoadDescriptor(DescriptorContent current) {
            // Only the directory and embedded flag carry over; IsInstalledPack and the lock that
            // enumeration set are not reapplied by LoadDescriptor.
            return LoadDescriptor(current.Directory, current.IsEmbeddedProject);
        }

        /// <summary>
        /// Charge le descriptor se trouvant dans <paramref name="dir"/>.
        /// Retourne null si le fichier device.json n'existe pas.
        /// </summary>
        public static DescriptorContent LoadDescriptor(string dir, bool isEmbeddedProject) {
            try {
                // This exception is caught just below, so an empty dir logs an error and returns
                // null instead of reaching the caller.
                if (string.IsNullOrWhiteSpace(dir)) throw new ArgumentNullException(nameof(dir));
                var firmwareFile = Path.Combine(dir, DescriptorFileName);
                if (!File.Exists(firmwareFile)) return null;

                var descriptor = TaltaZa.JsonExtensions.FromJsonFile<DescriptorContent>(firmwareFile);
                if (descriptor == null) return null;

                descriptor.Directory = dir;
                // Unlike EnumerateDir, this sets no installed-pack or lock flags and never reads
                // device.def.
                descriptor.IsPublished = File.Exists(Path.Combine(dir, PublishedFlagFileName));
                descriptor.IsEmbeddedProject = isEmbeddedProject;
                return descriptor;
            } catch (Exception ex) {
                Logging.Current.Error($"Failed to load device descriptor from '{dir}': {ex}");
                return null;
            }
        }

        /// <summary>
        /// Export a device project folder to a .shdd (ZIP) file.
        /// </summary>
        public static void ExportDescriptor(DescriptorContent project, bool pack) {
            // The project folder's own name becomes the default file name; trailing separators are
            // trimmed first so Devices\Proj\ yields Proj rather than an empty string.
            var defName = Path.GetFileName(project.Directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            if (string.IsNullOrWhiteSpace(defName)) {
                defName = "DeviceProject";
            }
            string saveFileName = defName;
            // Packs get a UTC suffix in yyyyMMdd_HHmm form, for example Proj_yyyyMMdd_HHmm.shdp.
            if (pack) {
                saveFileName = $"{saveFileName}_{DateTime.UtcNow.ToString("yyyyMMdd_HHmm")}";
            }

            // The extension chosen here decides later import behaviour, because ImportFromShdd
            // treats only .shdp files as installable packs.
            string saveExtension = pack ? "shdp" : "shdd";
            string saveFilter = $"SimHub Device Definition (*.{saveExtension})|*.{saveExtension}";

            var sfd = new SaveFileDialog {
                Title = "Export device project",
                Filter = saveFilter,
                FileName = $"{saveFileName}.{saveExtension}",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            // Cancelling the dialog does nothing, and export errors are shown to the user rather
            // than rethrown.
            if (sfd.ShowDialog() == true) {
                try {
                    Helpers.ExportToShdd(project.Directory, sfd.FileName, pack: pack);
                    MessageBox.Show($"Project exported successfully:\n{sfd.FileName}", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                } catch (Exception ex) {
                    MessageBox.Show($"Export failed:\n{ex.Message}", "Export", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Sauvegarde le descriptor fourni en écrivant device.json.
        /// </summary>
        internal static void SaveDescriptor(DescriptorContent descriptor) {
            // Unchanged descriptors are not rewritten, so LastModified and MinimumSimHubVersion
            // keep their values until the content really changes.
            if (!IsDescriptorChanged(descriptor)) return;

            if (descriptor == null) throw new ArgumentNullException(nameof(descriptor));
            if (string.IsNullOrWhiteSpace(descriptor.Directory))
                throw new InvalidOperationException("DescriptorContent.Directory must be set before saving.");

            var dir = descriptor.Directory;
            var firmwareFile = Path.Combine(dir, DescriptorFileName);

            // A new project can be saved to a folder that does not exist yet; IsDescriptorChanged
            // returns true for it because device.json is absent.
            Directory.CreateDirectory(dir);

            // Update timestamp and metadata
            descriptor.LastModified = DateTime.UtcNow;
            descriptor.MinimumSimHubVersion = SimHub.Plugins.Configuration.SimHubVersion.GetVersionAsString();

            // Write descriptor JSON
            descriptor.ToJsonFile(firmwareFile, false);
        }

        /// <summary>
        /// Exports a device project folder into a .shdd (ZIP) file.
        /// The device.json written into the archive gets a fresh LastModified timestamp.
        /// </summary>
        internal static void ExportToShdd(string sourceFolder, string outShddPath, bool pack) {
            if (string.IsNullOrWhiteSpace(sourceFolder)) throw new ArgumentNullException(nameof(sourceFolder));
            if (string.IsNullOrWhiteSpace(outShddPath)) throw new ArgumentNullException(nameof(outShddPath));
            if (!Directory.Exists(sourceFolder)) throw new DirectoryNotFoundException($"Source folder not found: {sourceFolder}");

            // Entry names are made relative to the parent folder, so every archive path starts
            // with the project folder name, as in Proj/device.json, and ImportFromShdd relies on
            // that top-level folder.
            var deviceFolderName = Path.GetFileName(sourceFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            var parentDir = Path.GetDirectoryName(sourceFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            // A source with no parent folder, such as a drive root, cannot produce that prefix and
            // is rejected.
            if (string.IsNullOrEmpty(deviceFolderName) || string.IsNullOrEmpty(parentDir))
                throw new ArgumentException("Invalid source folder.", nameof(sourceFolder));

            // Overwrite existing archive
            if (File.Exists(outShddPath)) File.Delete(outShddPath);

            using (var archive = ZipFile.Open(outShddPath, ZipArchiveMode.Create)) {
                // Files from every subfolder are added, and empty subfolders produce no entries.
                foreach (var filePath in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories)) {
                    var fileName = Path.GetFileName(filePath);

                    // Exclude published flag
                    if (string.Equals(fileName, PublishedFlagFileName, StringComparison.OrdinalIgnoreCase)) continue;

                    // Exclusions
                    if (fileName.StartsWith(".git", StringComparison.OrdinalIgnoreCase)) continue;
                    if (string.Equals(fileName, "Thumbs.db", StringComparison.OrdinalIgnoreCase)) continue;

                    // Zip entry names use forward slashes regardless of the local separator.
                    string entryName = GetRelativePathCompat(parentDir, filePath).Replace('\\', '/');

                    if (string.Equals(fileName, DescriptorFileName, StringComparison.OrdinalIgnoreCase)) {
                        try {
                            // Read JSON → modify → inject into ZIP
                            var json = File.ReadAllText(filePath, Encoding.UTF8);
                            var token = Newtonsoft.Json.Linq.JToken.Parse(json);
                            // Only the copy inside the archive gets the new timestamp, while the
                            // device.json on disk is left as it was.
                            token["LastModified"] = DateTime.UtcNow;
                            using (var entryStream = new StreamWriter(archive.CreateEntry(entryName, CompressionLevel.Optimal).Open(), Encoding.UTF8)) {
                                entryStream.Write(token.ToString(Newtonsoft.Json.Formatting.Indented));
                            }
                            // The continue skips the plain copy below so device.json is not added
                            // twice.
                            continue;
                        } catch (Exception ex) {
                            // On failure the loop falls through and stores the file unmodified.
                            Logging.Current.Error($"Failed to set PackedAt in '{filePath}': {ex}");
                        }
                    }

                    // Normal case (or device.json failed)
                    ZipFileExtensions.CreateEntryFromFile(archive, filePath, entryName, CompressionLevel.Optimal);
                }
            }
        }

        /// <summary>
        /// Import a .shdd (ZIP) device project into the specified target folder.
        /// </summary>
        internal static async Task<DescriptorContent> ImportFromShdd(string shddFile, string targetBaseDir, Func<DescriptorContent, Task<bool>> beforeImport = null) {
            // This prompt is used when timestamps are equal or cannot be compared, and any answer
            // but Yes cancels the import.
            Func<string, DescriptorContent, bool> overwritePrompt = (targetFolder, descriptor) => {
                return MessageBox.Show(
                    $"A definition for '{descriptor.DeviceDescription.Label}' ({descriptor.DescriptorUniqueId}) already exists.\n\nDo you want to overwrite it?",
                    "Overwrite existing definition",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes;
            };

            if (string.IsNullOrWhiteSpace(shddFile)) throw new ArgumentNullException(nameof(shddFile));
            if (!File.Exists(shddFile)) throw new FileNotFoundException("Package not found", shddFile);

            // Only .shdp packs are installable. They land in a folder named after
            // DescriptorUniqueId and get Locked forced on, while any other extension keeps the
            // archive's top-level folder name.
            bool isInstallableFile = Path.GetExtension(shddFile).Equals(".shdp", StringComparison.OrdinalIgnoreCase);

            // temp extraction folder
            var tempExtract = Path.Combine(Path.GetTempPath(), "shdd_extract_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempExtract);

            try {
                using (var archive = ZipFile.OpenRead(shddFile)) {
                    // detect top-level folder: inspect all entries, take the first non-empty segment
                    var firstEntry = archive.Entries
                        .Select(e => e.FullName.TrimStart('/'))
                        .Where(n => !string.IsNullOrWhiteSpace(n))
                        .Select(n => n.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault())
                        .FirstOrDefault();

                    // Only the first entry's top-level segment is used, so for Proj/device.json
                    // the project folder is Proj; entries under other top-level folders are still
                    // extracted but ignored afterwards.
                    if (string.IsNullOrEmpty(firstEntry)) throw new InvalidDataException("Archive seems empty or invalid.");

                    // extract all entries to temp folder
                    foreach (var entry in archive.Entries) {
                        // Filter published flag during import
                        if (Path.GetFileName(entry.FullName).Equals(PublishedFlagFileName, StringComparison.OrdinalIgnoreCase)) continue;

                        // Both slash styles are mapped to the local separator and leading
                        // separators are stripped before the path checks.
                        string normalized = entry.FullName.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
                        // Any name containing two dots in a row, even inside a file name, or any
                        // rooted path aborts the whole import.
                        if (normalized.Contains("..") || Path.IsPathRooted(normalized)) throw new InvalidDataException("Archive contains invalid paths.");

                        string dest = Path.Combine(tempExtract, normalized);
                        var destDir = Path.GetDirectoryName(dest);
                        if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir)) Directory.CreateDirectory(destDir);

                        // An empty Name marks a directory entry, which is created rather than
                        // extracted; extracted files overwrite existing ones.
                        if (string.IsNullOrEmpty(entry.Name)) {
                            Directory.CreateDirectory(dest);
                        } else {
                            entry.ExtractToFile(dest, true);
                        }
                    }

                    // device folder location in temp
                    var sourceDeviceFolder = Path.Combine(tempExtract, firstEntry);

                    // --- BEFORE IMPORT HOOK ---
                    var descriptor = LoadDescriptor(sourceDeviceFolder, false);
                    // The descriptor is read from the temp copy, so the hook and the checks below
                    // see the package's content before anything in targetBaseDir changes.
                    if (descriptor == null)
                        throw new InvalidDataException($"{DescriptorFileName} missing or invalid inside package.");

                    // A false result from the hook returns null, and temp cleanup still runs in
                    // finally.
                    if (beforeImport != null && !await beforeImport(descriptor))
                        return null; // user cancelled


                    // destination final
                    var targetDeviceFolder = isInstallableFile ? Path.Combine(targetBaseDir, descriptor.DescriptorUniqueId.ToString()) : Path.Combine(targetBaseDir, firstEntry);

                    // A pack with an empty id is refused before any destination folder is created
                    // or deleted.
                    if (isInstallableFile) {
                        if (descriptor.DescriptorUniqueId == Guid.Empty) {
                            throw new InvalidDataException("DescriptorUniqueId missing; cannot install pack.");
                        }
                    }

                    // ensure targetBaseDir exists
                    Directory.CreateDirectory(targetBaseDir);

                    // if target exists -> warn user or overwrite
                    if (Directory.Exists(targetDeviceFolder)) {
                        // The existing descriptor's timestamp picks the prompt: an older import
                        // gets a warning, a newer one an update question, and an equal one the
                        // plain overwrite prompt. An unreadable existing descriptor, or a default
                        // LastModified on either side, falls back to the overwrite prompt.
                        var existing = LoadDescriptor(targetDeviceFolder, false);
                        // Compare timestamps
                        if (existing != null && descriptor.LastModified != default && existing.LastModified != default) {
                            // Both sides go through ToUniversalTime so timestamps of different
                            // kinds compare on the same basis.
                            var newer = descriptor.LastModified.ToUniversalTime();
                            var older = existing.LastModified.ToUniversalTime();

                            if (newer < older) {
                                // Import is older → strong warning
                                var result = MessageBox.Show(
                                    $"The installed definition is newer.\n\n" +
                                    $"Installed: {older:yyyy-MM-dd HH:mm} UTC\n" +
                                    $"Importing: {newer:yyyy-MM-dd HH:mm} UTC\n\n" +
                                    $"Do you still want to replace it?",
                                    "Older definition",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Warning
                                );

                                if (result == MessageBoxResult.No)
                                    return null;
                            } else if (newer > older) {
                                // Import is newer → mild message
                                var result = MessageBox.Show(
                                    $"A newer version of this definition was detected.\n\n" +
                                    $"Installed: {older:yyyy-MM-dd HH:mm} UTC\n" +
                                    $"Importing: {newer:yyyy-MM-dd HH:mm} UTC\n\n" +
                                    $"Do you want to update it?",
                                    "Update definition",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question
                                );

                                if (result == MessageBoxResult.No)
                                    return null;
                            } else {
                                // Same timestamp → just ask normal overwrite
                                if (overwritePrompt != null && !overwritePrompt(targetDeviceFolder, descriptor))
                                    return null;
                            }
                        } else {
                            // No readable definition or missing timestamp → fallback to normal overwrite prompt
                            if (overwritePrompt != null && !overwritePrompt(targetDeviceFolder, descriptor))
                                return null;
                        }

                        // The old folder is removed only after the user agrees, and before the
                        // move, because Directory.Move fails when the destination exists.
                        Directory.Delete(targetDeviceFolder, true);
                    }

                    // move device folder to target (prefer Move, fallback to copy)
                    try {
                        // Directory.Move fails across volumes, for example when the temp folder is
                        // on another drive than targetBaseDir, so a recursive copy is the fallback
                        // and the temp cleanup removes the leftovers.
                        Directory.Move(sourceDeviceFolder, targetDeviceFolder);
                    } catch {
                        // fallback copy recursive
                        CopyDirectoryRecursive(sourceDeviceFolder, targetDeviceFolder);
                    }

                    // For installable pack (.shdp), force descriptor Locked = true
                    if (isInstallableFile) {
                        // Locked is written into the installed device.json itself, so the lock
                        // persists on disk; JToken.ToString writes the file indented.
                        var descriptorFile = Path.Combine(targetDeviceFolder, DescriptorFileName);
                        if (File.Exists(descriptorFile)) {
                            var json = File.ReadAllText(descriptorFile, Encoding.UTF8);
                            var token = Newtonsoft.Json.Linq.JToken.Parse(json);
                            token["Locked"] = true;
                            File.WriteAllText(descriptorFile, token.ToString(), Encoding.UTF8);
                        }
                    }

                    // Reload descriptor from targetDeviceFolder
                    var imported = LoadDescriptor(targetDeviceFolder, false);

                    // The result is reloaded from the final folder so it reflects the forced lock
                    // and the new Directory; any error above is logged and gives null.
                    return imported;
                }
            } catch (Exception ex) {
                Logging.Current.Error($"ImportFromShdd failed for '{shddFile}': {ex}");
                return null;
            } finally {
                // cleanup temp
                try { Directory.Delete(tempExtract, true); } catch { }
            }
        }

        /// <summary>
        /// Recreates the directory tree first so empty folders survive, then copies every file with
        /// overwrite, placing each by its path relative to src.
        /// </summary>
        private static void CopyDirectoryRecursive(string src, string dst) {
            Directory.CreateDirectory(dst);
            foreach (var dir in Directory.GetDirectories(src, "*", SearchOption.AllDirectories)) {
                var rel = GetRelativePathCompat(src, dir);
                var targetDir = Path.Combine(dst, rel);
                if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);
            }
            foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories)) {
                var rel = GetRelativePathCompat(src, file);
                var targetFile = Path.Combine(dst, rel);
                var targetDir = Path.GetDirectoryName(targetFile);
                if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);
                File.Copy(file, targetFile, true);
            }
        }

        // Compatible path.
        // .NET Framework has no Path.GetRelativePath()
        private static string GetRelativePathCompat(string basePath, string fullPath) {
            // An empty base returns the full path unchanged, and an empty full path returns an
            // empty string.
            if (string.IsNullOrEmpty(basePath)) return fullPath;
            if (string.IsNullOrEmpty(fullPath)) return string.Empty;

            basePath = Path.GetFullPath(basePath);
            // The trailing separator matters because without it MakeRelativeUri treats the last
            // base segment as a file; with base C:\a\Proj and file C:\a\Proj\x.txt the result
            // would be Proj/x.txt instead of x.txt.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                basePath += Path.DirectorySeparatorChar;
            }

            fullPath = Path.GetFullPath(fullPath);

            Uri baseUri = new Uri(basePath, UriKind.Absolute);
            Uri fullUri = new Uri(fullPath, UriKind.Absolute);

            // MakeRelativeUri escapes characters such as spaces, so the result is unescaped before
            // the slashes are turned back into local separators.
            return Uri.UnescapeDataString(baseUri.MakeRelativeUri(fullUri).ToString())
                      .Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
