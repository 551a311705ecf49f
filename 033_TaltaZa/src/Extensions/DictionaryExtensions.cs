using System.Collections.Generic;

namespace TaltaZa.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value stored under key, or defaultValue when there is none.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }
    }
}
