using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelraLix {
    /// <summary>
    /// A <see cref="ResXWrapper"/> that loads a base RESX file and also maintains a .diff.resx file.
    /// The diff file is merged in memory, while saving only writes changed/added entries to the diff file.
    /// </summary>
    public class ResXDiffWrapper : ResXWrapper {
        /// <summary>
        /// Keys are matched case-insensitively throughout, so keys differing only in case collapse
        /// into one entry, and the last one read wins.
        /// </summary>
        public string DiffPath { get; }
        public ResXWrapper DiffFile { get; }

        private Dictionary<string, Entry> OriginalEntries { get; set; }

        /// <summary>
        /// The snapshot must be taken before RebuildMerged replaces EntriesInternal. Otherwise diff
        /// entries would enter the baseline and never be written back as changes.
        /// </summary>
        public ResXDiffWrapper(string baseFilePath) : base(baseFilePath) {
            // Keep a snapshot of the base (original) entries
            OriginalEntries = EntriesInternal.ToDictionary(i => i.Key, i => i.Value, StringComparer.OrdinalIgnoreCase);
            DiffPath = Path.ChangeExtension(baseFilePath, ".diff.resx");
            DiffFile = new ResXWrapper(DiffPath);
            RebuildMerged();
        }

        /// <summary>
        /// Rebuilds the merged entries: start with base entries, overlay diff entries (diff wins).
        /// </summary>
        private void RebuildMerged() {
            var merged = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

            foreach (var kv in OriginalEntries)
                merged[kv.Key] = kv.Value;

            // Overlaid second, so a key present in both files takes the diff value and metadata.
            foreach (var kv in DiffFile.Entries)
                merged[kv.Key] = kv.Value;

            EntriesInternal = merged;
        }

        /// <summary>
        /// Saves only differences (changed or added entries) to the diff file.
        /// Unchanged entries are omitted entirely.
        /// </summary>
        public override void Save() {
            // Ensure the file exists in case it was deleted
            if (!File.Exists(Filename))
                ResXHelper.WriteResX(Filename, Enumerable.Empty<Entry>());

            var original = OriginalEntries;
            List<Entry> diffEntries = new List<Entry>();

            // Keys removed from the merged set are not written to the diff, so a deletion survives
            // only in memory; the base file still supplies them on the next load.
            foreach (var kv in EntriesInternal) {
                var current = kv.Value;
                original.TryGetValue(current.Key, out Entry baseEntry);

                bool added = baseEntry == null;
                // Value is compared with ordinal string equality, so a change in case or
                // whitespace alone counts as a change.
                bool changed = baseEntry != null &&
                               (current.Value != baseEntry.Value ||
                                !LocMeta.MetadataEquals(current.Meta, baseEntry.Meta));

                if (added || changed)
                    diffEntries.Add(current.Clone()); // clone to avoid shared references
            }

            // Sort for stable output
            diffEntries = diffEntries.OrderBy(e => e.Key, StringComparer.OrdinalIgnoreCase).ToList();

            // Write only the changes to the .diff.resx file
            ResXHelper.WriteResX(DiffPath, diffEntries);
        }

        /// <summary>
        /// Writes the full merged set to a consolidated RESX file (e.g., a plain .resx without .diff).
        /// </summary>
        public void SaveConsolidated(string path) {
            var sorted = EntriesInternal.Values.OrderBy(e => e.Key, StringComparer.OrdinalIgnoreCase);
            ResXHelper.WriteResX(path, sorted);
        }
    }
}
