namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

/// <summary>
/// A WeakCache for string keys (backward compatibility)
/// </summary>
public class WeakCache<TObject> : WeakCache<string, TObject> where TObject : class
{
    /// <summary>
    /// String-keyed form of the two-parameter cache.
    /// </summary>
    public WeakCache() : base()
    {
    }
}

/// <summary>
/// Thread-safe weak-reference cache
/// </summary>
public class WeakCache<TKey, TObject> : IWeakCacheCleanup where TObject : class
{
    ~WeakCache()
    {

    }

    /// <summary>
    /// An entry's object stays cached only while something else references it.
    /// </summary>
    private readonly
        ConcurrentDictionary<TKey, WeakReference<TObject>> _cache = new();

    public WeakCache()
    {
        WeakCacheCleanupHub.Instance.Register(this);
    }

    /// <summary>Remove entries whose targets have been collected.</summary>
    public void Cleanup()
    {
        // ConcurrentDictionary enumeration tolerates concurrent changes, so entries added during
        // the sweep may or may not be visited.
        foreach (KeyValuePair<TKey, WeakReference<TObject>> kv in _cache)
        {
            if (!kv.Value.TryGetTarget(out _))
                _cache.TryRemove(kv.Key, out _);
        }
    }

    /// <summary>Get-or-add returning the live instance.</summary>
    public TObject GetOrAdd(TKey key, Func<TKey, TObject> factory)
    {
        // Loops until a live entry is found or its own entry is stored. If another thread adds the
        // key first, the freshly created object is dropped and the other thread's object is
        // returned on retry. So factory may run more than once per key.
        while (true)
        {
            if (_cache.TryGetValue(key, out WeakReference<TObject> weak))
            {
                if (weak.TryGetTarget(out TObject alive))
                    return alive;

                // The dead entry must go, or TryAdd below would keep failing.
                _cache.TryRemove(key, out _); // dead → purge
            }

            // Create & store
            TObject created = factory(key);
            var newWeak = new WeakReference<TObject>(created);

            if (_cache.TryAdd(key, newWeak))
                return created;
        }
    }

    /// <summary>Try-get with safe WeakReference check.</summary>
    public bool TryGetValue(TKey key, out TObject value)
    {
        if (_cache.TryGetValue(key, out WeakReference<TObject> weak))
        {
            if (weak.TryGetTarget(out value))
                return true;

            // Lookups purge dead entries they meet.
            _cache.TryRemove(key, out _);
        }

        value = null;
        return false;
    }

    /// <summary>Returns the cached instance if it is still alive.</summary>
    public TObject GetValueOrDefault(TKey key)
    {
        // Unlike TryGetValue, leaves a dead entry for Cleanup.
        if (_cache.TryGetValue(key, out WeakReference<TObject> weak) &&
            weak.TryGetTarget(out var alive))
            return alive;

        return default;
    }

    /// <summary>Indexer shortcut (pass-through to GetValueOrDefault).</summary>
    public TObject this[TKey key]
    {
        get => GetValueOrDefault(key);
        // Overwrites unconditionally; a null value reads back as null.
        set => _cache[key] = new WeakReference<TObject>(value);
    }

    /// <summary>Remove all entries (strong-GC independent).</summary>
    public void Clear() => _cache.Clear();

    public void TryRemove(TKey key) => _cache.TryRemove(key, out _);

}
