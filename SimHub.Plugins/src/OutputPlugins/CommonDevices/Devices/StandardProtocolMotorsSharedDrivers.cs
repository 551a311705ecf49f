/*
 * Process-wide registry that lets code publish a motors driver under a string key, so managers
 * that do not own a connection can reach it. Providers are stored rather than drivers and are
 * invoked on every lookup, so each call sees whatever the provider returns at that moment.
 */
using LanleLio.Interfaces;
using System;
using System.Collections.Concurrent;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public static class StandardProtocolMotorsSharedDrivers
    {
        private static readonly ConcurrentDictionary<string, Func<IMotorsDriver>> drivers = new ConcurrentDictionary<string, Func<IMotorsDriver>>();

        public static void Register(string key, Func<IMotorsDriver> driverProvider)
        {
            // Indexer assignment replaces any provider already registered under the same key.
            drivers[key] = driverProvider;
        }

        public static void Unregister(string key)
        {
            // Removing an unknown key does nothing.
            drivers.TryRemove(key, out _);
        }

        internal static IMotorsDriver GetDriver(string key)
        {
            // The null key is checked first because the dictionary rejects null keys; a missing
            // key or a null provider also yields null.
            return key != null && drivers.TryGetValue(key, out var driver) ? driver?.Invoke() : null;
        }
    }
}
