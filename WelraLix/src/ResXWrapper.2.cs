/*
 * Edits one .resx file as an ordered list of Entry objects. The constructor reads the file (a
 * missing file gives an empty list), the entry methods change the list in memory, and Save
 * rewrites the whole file in list order. Keys are compared with ordinal, case-sensitive equality,
 * unlike the provider's case-insensitive dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.IO;
using System.Collections;

namespace WelraLix
{
    public class ResXWrapper
    {
        public List<Entry> Entries { get; private set; }
        public string Filename { get; }

        public ResXWrapper(string filename)
        {
            Entries     = ReadResX(filename);
            Filename    = filename;
        }

        public void AddEntry(string key, string value)
        {
            // An existing key keeps its current value; UpdateEntry overwrites it.
            if (Entries.FirstOrDefault(i => i.Key == key) == null)
            {
                Entries.Add(new Entry(key, value));
            }
        }

        /// <summary>
        /// Returns true when the key was added or its text changed, and false when the text already
        /// matched.
        /// </summary>
        public bool UpdateEntry(string key, string value)
        {
            var entry = Entries.FirstOrDefault(i => i.Key == key);
            if (entry == null)
            {
                Entries.Add(new Entry(key, value));
                return true;
            }

            if (entry.Value != value)
            {
                entry.Value = value;
                return true;
            }

            return false;
        }

        public void RemoveEntry(string key)
        {
            // Removes every entry with that key, including duplicates.
            Entries.RemoveAll(i => i.Key == key);
        }

        public Entry GetEntry(string key)
        {
            return Entries.FirstOrDefault(i => i.Key == key);
        }

        public void Save()
        {
            // Creates the file if it is absent, and replaces its previous content otherwise.
            WriteResX(Filename, Entries);
        }

        public static void WriteResX(string fileName, List<Entry> ressources)
        {
            using (IResourceWriter resx = new ResXResourceWriter(fileName))
            {
                foreach(var resource in ressources)
                {
                    resx.AddResource(resource.Key, resource.Value);
                }
            }
        }

        public static List<Entry> ReadResX(string fileName)
        {
            List<Entry> ressources = new List<Entry>();
            
            if (File.Exists(fileName))
            {
                try
                {
                    using (IResourceReader resx = new ResXResourceReader(fileName))
                    {
                        foreach(DictionaryEntry resource in resx)
                        {
                            // Non-string values are stored as null text.
                            ressources.Add(new Entry(resource.Key.ToString(), resource.Value as string));
                        }
                    }
                }
                catch (Exception)
                {
                    // Only a completely empty file is treated as having no entries; other read
                    // failures propagate.
                    if (File.ReadAllText(fileName) == string.Empty)
                    {
                        return ressources;
                    }

                    throw;
                }
            }

            return ressources;
        }
    }
}
