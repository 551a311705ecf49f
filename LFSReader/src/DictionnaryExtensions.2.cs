/*
 * Adds a dictionary lookup for LFSTrackInfo values where a null key or a missing key both return
 * null instead of throwing.
 */
using System.Collections.Generic;

namespace LFSReader
{
    public static class DictionnaryExtensions
    {
        public static V GetValueOrDefault<K, V>(this IDictionary<K, V> dic, K key) where V : LFSTrackInfo
        {
            if (key == null)
                return default;

            return dic.TryGetValue(key, out var value)
                 ? value
                 : default;
        }
    }
}
