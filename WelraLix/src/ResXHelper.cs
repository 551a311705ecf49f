using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Resources;
using Newtonsoft.Json;

namespace WelraLix {
    /// <summary>
    /// Writes go to a temp file first and then replace the target, so a failed write leaves the
    /// previous file in place.
    /// </summary>
    public static class ResXHelper {
        public static void WriteResX(string filename, IEnumerable<Entry> entries) {
            // Interning makes every caller using an equal path string lock the same object. This
            // only serializes writers inside this process.
            lock (string.Intern(filename)) {
                var tempFile = filename + ".tmp";
                var backupFile = filename + ".bkp";
                WriteResXInternal(tempFile, entries);
                // If the original file doesn't exist, simply move the temp file
                if (!File.Exists(filename)) {
                    if (File.Exists(tempFile)) {
                        // File.Replace requires an existing destination, so a first write moves
                        // the temp file instead.
                        File.Move(tempFile, filename);
                    }
                    return;
                }

                // Delete old backup if exists
                if (File.Exists(backupFile)) {
                    // File.Replace cannot overwrite an existing backup file, so the old backup is
                    // removed first.
                    File.Delete(backupFile);
                }

                // Atomically replace the original file, keep backup
                File.Replace(tempFile, filename, backupFile);
            }
        }

        public static void WriteResXInternal(string fileName, IEnumerable<Entry> resources) {
            using (ResXResourceWriter resx = new ResXResourceWriter(fileName)) {
                foreach (Entry item in resources) {
                    // Values are written as strings, and a null value is written as a null
                    // resource.
                    ResXDataNode node = new ResXDataNode(item.Key,item.Value);

                    // if item.Meta is available, serialize it as JSON and add it as comment
                    if(item.Meta != null)
                        node.Comment = JsonConvert.SerializeObject(item.Meta);
                    resx.AddResource(node);
                }
            }
        }

        /// <summary>
        /// A missing file yields an empty list rather than an exception.
        /// </summary>
        public static List<Entry> ReadResX(string fileName) {
            var entries = new List<Entry>();
            if (File.Exists(fileName)) {
                // Read with node-based reader so the Comment property is available
                var reader = new ResXResourceReader(fileName) { UseResXDataNodes = true };
                using (reader) {
                    foreach (System.Collections.DictionaryEntry kv in reader) {
                        var node = (ResXDataNode)kv.Value;
                        string name = node.Name;

                        // Prefer the raw string from ResX so we don't hit type resolution issues
                        string value = node.GetValue((ITypeResolutionService)null) as string;

                        // Read metadata from the ResX comment (if present)
                        string comment = node.Comment;
                        LocMeta meta = null;
                        if (!string.IsNullOrWhiteSpace(comment)) {
                            try {
                                // Unreadable metadata leaves meta null, so the entry is still
                                // loaded, just without metadata.
                                meta = JsonConvert.DeserializeObject<LocMeta>(comment);
                            } catch {
                                // ignored: malformed comment metadata
                            }
                        }

                        entries.Add(new Entry(name, value, meta, fileName));
                    }
                }
            }
            return entries;
        }
    }
}
