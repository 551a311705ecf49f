using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TaltaZa.Extensions.DictionnaryExtensions
{
    /// <summary>
    /// The dictionary helpers as the files importing TaltaZa.Extensions.DictionnaryExtensions call
    /// them (014, 036, 051); the dictionary ones are those of TaltaZa.Extensions.DictionaryExtensions.
    /// </summary>
    public static class DictionnaryExtensionMethods
    {
        public static V GetOrAdd<K, V>(this IDictionary<K, V> dictionary, K key, Func<V> factory, bool threadSafe = false)
        {
            return TaltaZa.Extensions.DictionaryExtensions.GetOrAdd(dictionary, key, factory, threadSafe);
        }

        public static V GetValueOrDefault<K, V>(this IDictionary<K, V> dictionary, K key, V defaultValue = default)
        {
            return TaltaZa.Extensions.DictionaryExtensions.GetValueOrDefault(dictionary, key, defaultValue);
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
