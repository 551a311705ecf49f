/*
 * Keeps one .resx file's entries in a case-insensitive dictionary, filled by ResXHelper at
 * construction; add, update and remove change only memory until Save rewrites the file with the
 * entries sorted by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Xml.Linq;

namespace WelraLix {
    public class ResXWrapper : IResXWrapper {
        protected Dictionary<string, Entry> EntriesInternal { get; set; }
        public IReadOnlyDictionary<string, Entry> Entries { get { return EntriesInternal; } }
        public string Filename { get; }

        public ResXWrapper(string filename) {
            Filename = filename;
            LoadEntries();
        }

        protected virtual void LoadEntries() {
            var loadedList = ResXHelper.ReadResX(Filename);
            // Keys that differ only by case count as one, so if the file repeats a key the first
            // occurrence is kept and later ones are dropped.
            var dict = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            foreach (var e in loadedList) {
                if (!dict.ContainsKey(e.Key)) {
                    dict.Add(e.Key, e);
                }
            }
            EntriesInternal = dict;
        }

        public virtual void AddEntry(string key, string value, LocMeta meta = null) {
            // An existing key, in any case, leaves the entry untouched; UpdateEntry is what
            // overwrites.
            if (!EntriesInternal.ContainsKey(key)) {
                EntriesInternal.Add(key, new Entry(key, value, meta, null));
            }
        }
        
        public virtual bool UpdateEntry(string key, string value, LocMeta meta = null) {
            if (EntriesInternal.TryGetValue(key, out var existing)) {
                // A changed value or differing metadata replaces the whole entry, and the new
                // entry gets null as its fourth argument.
                if (existing.Value != value || !LocMeta.MetadataEquals(meta, existing.Meta)) {
                    EntriesInternal[key] = new Entry(key, value, meta, null);
                    return true; // Entry was updated
                }
                return false; // Entry found but no changes
            }
            else {
                EntriesInternal.Add(key, new Entry(key, value, meta, null));
                return true; // Entry added as new
            }
        }

        public virtual void RemoveEntry(string key) {
            EntriesInternal.Remove(key);
        }

        public virtual Entry GetEntry(string key) {
            if (EntriesInternal.TryGetValue(key, out var e)) {
                return e;
            }
            return null;
        }

        public virtual void Save() {
            // OrderBy uses the default culture-aware string comparer, not the dictionary's ordinal
            // one.
            ResXHelper.WriteResX(Filename, EntriesInternal.OrderBy(i => i.Key).Select(i => i.Value));
        }
    }
}
