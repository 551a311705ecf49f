// The dictionary helpers GameReaderCommon and TaltaZa call; no TaltaZa file declared them.
using System;
using System.Collections.Generic;

namespace TaltaZa.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value under key, adding the one made by factory first when there is none.
        /// With threadSafe the lookup and the add happen under a lock on the dictionary.
        /// </summary>
        public static V GetOrAdd<K, V>(this IDictionary<K, V> dictionary, K key, Func<V> factory, bool threadSafe = false)
        {
            if (threadSafe)
            {
                lock (dictionary)
                {
                    return GetOrAdd(dictionary, key, factory, false);
                }
            }
            if (!dictionary.TryGetValue(key, out V value))
            {
                value = factory();
                dictionary[key] = value;
            }
            return value;
        }

        public static V GetValueOrDefault<K, V>(this IDictionary<K, V> dictionary, K key, V defaultValue = default)
        {
            return dictionary.TryGetValue(key, out V value) ? value : defaultValue;
        }
    }
}
