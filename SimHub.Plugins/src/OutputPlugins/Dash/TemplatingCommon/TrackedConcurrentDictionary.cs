/*
 * Wraps a Dictionary behind a lock, with a counter that lets Clear skip the lock when nothing was
 * requested since the last clear.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

using System.Collections.Concurrent;

using System.Runtime.CompilerServices;
using TaltaZa.Extensions;

internal class TrackedConcurrentDictionary<TKey, TValue>
{
    /// <summary>
    /// Counts GetOrAdd calls, hits included, rather than entries, and only Clear resets it.
    /// </summary>
    private int count;
    Dictionary<TKey, TValue> dict;

    public TrackedConcurrentDictionary(int concurrencyLevel, int capacity)
    {
        dict = new Dictionary<TKey, TValue>(capacity: 50);
    }

    public void Clear()
    {
        if (count > 0)
        {
            lock (dict)
            {
                // Checked again under the lock so that concurrent Clear calls clear only once.
                if (count > 0)
                {
                    Interlocked.Exchange(ref count, 0);
                    dict.Clear();
                }
            }
        }
    }

    public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
    {
        lock (dict)
        {
            Interlocked.Increment(ref count);
            return dict.GetOrAdd(key, () => valueFactory(key), true);
        }
    }

}
