/*
 * Keeps a map of named maximum values, loaded from a per-name JSON file in the given folder, with
 * an empty map when loading yields null.
 */
using System.IO;
using System.Collections.Generic;
using TaltaZa;
using TaltaZa.Extensions;
using System.Linq;

namespace GameReaderCommon
{
    public class MaxValueStorage
    {
        private string SettingsPath;
        private Dictionary<string, double> MaxStore = new Dictionary<string, double>();

        public MaxValueStorage(string name, string path)
        {
            SettingsPath += Path.Combine(path, "MaxValueStore_" + name + ".json");
            MaxStore = SettingsPath.FromJsonFile<Dictionary<string, double>>() ?? new Dictionary<string, double>();

            // A single empty key or a single key starting with "UNKNOW" discards every loaded
            // entry, not just the bad one.
            if (MaxStore.Keys.Any(i => string.IsNullOrEmpty(i) || (i ?? "").StartsWith("UNKNOW")))
                MaxStore.Clear();
        }

        private void Save()
        {
            if (MaxStore.Keys.Cast<string>().Any(i => !string.IsNullOrEmpty(i) || !(i ?? "").StartsWith("UNKNOW")))
                MaxStore.ToJsonFile(SettingsPath);
        }

        /// <summary>
        /// Empties only the in-memory map and does not touch the file.
        /// </summary>
        internal void Clear()
        {
            MaxStore.Clear();
        }
    }
}
