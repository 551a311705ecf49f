using System;
using System.Threading;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

using System.Runtime.CompilerServices;

/// <summary>Singleton that owns a 5-s timer and raises cleanup for all caches.</summary>
public sealed class WeakCacheCleanupHub
{
    public static WeakCacheCleanupHub Instance => _instance.Value;

    /// <summary>
    /// Subscribers are held weakly so registering never keeps a cache alive. Dead entries are
    /// dropped on the next tick.
    /// </summary>
    private readonly List<WeakReference<IWeakCacheCleanup>> _subscribers =
        new();
    private readonly object _lock = new();

    private WeakCacheCleanupHub()
    {
        // Background timer – ticks every 5 s while the process is alive
        new Thread(() =>
        {
            // The loop never exits; IsBackground lets the process end anyway.
            while (true)
            {
                Thread.Sleep(TimeSpan.FromSeconds(5));
                RaiseCleanup();
            }
        })
        { IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "WeakCache-Cleanup" }
        .Start();
    }

    public void Register(IWeakCacheCleanup cache)
    {
        lock (_lock)
            _subscribers.Add(new WeakReference<IWeakCacheCleanup>(cache));
    }

    private void RaiseCleanup()
    {
        // Clean up live subscribers and remove dead refs
        lock (_lock)
        {
            // Iterates backwards so RemoveAt does not shift entries not yet visited.
            for (int i = _subscribers.Count - 1; i >= 0; i--)
            {
                // Each Cleanup runs on the hub thread while _lock is held, so Register calls wait
                // for the whole pass.
                if (_subscribers[i].TryGetTarget(out var c))
                    c.Cleanup();
                else
                    _subscribers.RemoveAt(i);
            }
        }
    }

    // lazily created – thread-safe
    private static readonly Lazy<WeakCacheCleanupHub> _instance =
        new(() => new WeakCacheCleanupHub());
}
