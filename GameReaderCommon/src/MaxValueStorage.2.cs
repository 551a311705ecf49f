/*
 * Keeps named maximum values in a dictionary loaded from a JSON file, named after the store, in
 * the given folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaltaZa;

namespace GameReaderCommon
{
    public class MaxValueStorage
    {
        private string SettingsPath;
        private Dictionary<string, double> MaxStore = new Dictionary<string, double>();

        /// <summary>
        /// A null result from the file gives an empty store. If any key is empty or starts with
        /// "UNKNOW", the whole loaded store is discarded.
        /// </summary>
        public MaxValueStorage(string name, string path)
        {
            this.SettingsPath = SettingsPath + Path.Combine(path, "MaxValueStore_" + name + ".json");
            MaxStore = JsonExtensions.FromJsonFile<Dictionary<string, double>>(SettingsPath) ?? new Dictionary<string, double>();
            if (MaxStore.Keys.Any(i => string.IsNullOrEmpty(i) || (i ?? "").StartsWith("UNKNOW")))
            {
                MaxStore.Clear();
            }
        }

        private void Save()
        {
            if (MaxStore.Keys.Cast<string>().Any(i => !string.IsNullOrEmpty(i) || !(i ?? "").StartsWith("UNKNOW")))
            {
                MaxStore.ToJsonFile(SettingsPath, prettyPrint: false);
            }
        }

        internal void Clear()
        {
            MaxStore.Clear();
        }
    }
}
