using System.Collections.Generic;

namespace LFSReader
{

    public static class DictionnaryExtensions
    {
        /// <summary>
        /// Returns null instead of throwing for a null or missing key. The constraint limits it to
        /// LFSTrackInfo dictionaries.
        /// </summary>
        public static V GetValueOrDefault<K, V>(this IDictionary<K, V> dic, K key) where V : LFSTrackInfo
        {
            if (key == null)
                return default;

            if (dic.TryGetValue(key, out var result))
                return result;

            return default;

        }
    }
}
