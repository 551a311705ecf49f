// The dictionary helpers GameReaderCommon and TaltaZa call; no TaltaZa file declared them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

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

        /// <summary>
        /// The value kept for key, made by factory on first use; the table drops it with the key.
        /// </summary>
        public static V GetOrAdd<K, V>(this ConditionalWeakTable<K, V> table, K key, Func<V> factory) where K : class where V : class
        {
            return table.GetValue(key, k => factory());
        }
    }
}
