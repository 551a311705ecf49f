/*
 * Holds lists of string pairs grouped by category, plus a hash naming the resolve they came from.
 * Any holder can ask for the cache to be persisted: RequestCacheSave raises SaveCache with this
 * cache as sender and null args. If no handler is attached, the request does nothing.
 */
using System;
using System.Collections.Generic;

namespace SimHub.Plugins
{
    /// <summary>
    /// A cache of resolves 
    /// </summary>
    public class ResolveCache
    {
        /// <summary>
        /// Hash identifying the cached resolve
        /// </summary>
        public string Hash;
        public List<KeyValuePair<string, string>> InputPlugins;
        public List<KeyValuePair<string, string>> UserPlugins;
        public List<KeyValuePair<string, string>> CorePlugins;
        public List<KeyValuePair<string, string>> Readers;
        public List<KeyValuePair<string, string>> MainMenu;
        public Dictionary<string, List<KeyValuePair<string, string>>> AdditionalCaches { get; internal set; } = new Dictionary<string, List<KeyValuePair<string, string>>>();

        public void RequestCacheSave()
        {
            SaveCache?.Invoke(this, null);
        }

        public event EventHandler SaveCache;            
    }
}
