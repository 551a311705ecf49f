using System;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

/// <summary>
/// A thread-safe, weak-reference list that is registered with
/// <see cref="WeakCacheCleanupHub"/> for periodic dead-entry removal.
/// </summary>
public class WeakList<T> : IWeakCacheCleanup where T : class
{
    private readonly List<WeakReference<T>> _items = new();
        /// <summary>
        /// Holds the same lock as Add, Cleanup and AliveItems until disposed. Dispose on the thread
        /// that acquired it, because Monitor.Exit needs the owning thread.
        /// </summary>
        public IDisposable AcquireLock()
    {
        return new Locker(_lock);
    }

    private readonly object _lock = new();

    public WeakList()
    {
        // The hub keeps only a weak reference, so the list stays collectable.
        WeakCacheCleanupHub.Instance.Register(this);
    }

    public void Add(T item)
    {
        if (item == null) throw new ArgumentNullException(nameof(item));

        lock (_lock)
            _items.Add(new WeakReference<T>(item));
    }

    // Live objects (may be empty)
    public IEnumerable<T> AliveItems
    {
        get
        {
            // The lock is held across yields for as long as the caller's foreach runs. It is
            // released only when the enumerator is disposed, which blocks Add and Cleanup on other
            // threads meanwhile.
            lock (_lock)
            {
                // Yield live ones, skipping dead refs
                foreach (WeakReference<T> wr in _items)
                    if (wr.TryGetTarget(out T obj))
                        yield return obj;

            }
        }
    }

    // Called by the central hub -------------------------------------------
    public void Cleanup()
    {
        lock (_lock)
        {
            // Backwards so RemoveAt does not skip entries.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                if (!_items[i].TryGetTarget(out _))
                    _items.RemoveAt(i);          // dead reference
            }
        }
    }

    /// <summary>Remove everything – call from Dispose if required.</summary>
    public void Clear()
    {
        lock (_lock) _items.Clear();
    }

    private class Locker : IDisposable
    {
        private readonly object _sync;

        public Locker(object sync)
        {
            _sync = sync;
            // Enter here pairs with Exit in Dispose, so each Locker must be disposed exactly once.
            System.Threading.Monitor.Enter(_sync);
        }

        public void Dispose()
        {
            System.Threading.Monitor.Exit(_sync);
        }
    }
}
