/*
 * Shares one connection per device path among several users by counting references. Acquire
 * creates the connection through the supplied factory on the first request for a path, raises its
 * count and returns a lease. Disposing the lease calls Release, and the last release removes the
 * entry and disposes the connection. One lock guards the dictionary and every count, so Acquire
 * and Release may run on different threads.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.Threading;
using SimHub.LibUsbNative;
using SimHub.BitmapDisplay.Altavia.AirLink;
using SimHub.BitmapDisplay.Core;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using static SimHub.Logging;
using Log = SimHub.Logging;

namespace SimHub.BitmapDisplay.Altavia.AirLink
{
    public sealed class SharedWinUsbConnectionManager<TConnection> where TConnection : class, IDisposable
    {
        private sealed class SharedConnection
        {
            public string Key;
            public TConnection Connection;
            public int RefCount;
        }

        /// <summary>
        /// Each lease stands for exactly one count. Interlocked.Exchange clears _shared on the
        /// first Dispose, so a second Dispose does not release again. Connection is only usable
        /// until Dispose.
        /// </summary>
        private sealed class ConnectionLease : IDisposableConnection<TConnection>, IDisposable
        {
            private readonly SharedWinUsbConnectionManager<TConnection> _manager;
            private SharedConnection? _shared;

            public TConnection Connection => _shared.Connection;

            public ConnectionLease(SharedWinUsbConnectionManager<TConnection> manager, SharedConnection shared)
            {
                _manager = manager;
                _shared = shared;
            }

            public void Dispose()
            {
                SharedConnection? shared = System.Threading.Interlocked.Exchange(ref _shared, null);
                if (shared != null)
                {
                    _manager.Release(shared);
                }
            }
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, SharedConnection> _connections =
            new Dictionary<string, SharedConnection>(StringComparer.OrdinalIgnoreCase);

        private readonly Func<string, TConnection> _factory;

        public SharedWinUsbConnectionManager(Func<string, TConnection> factory)
        {
            // A null factory fails at construction rather than on the first Acquire.
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// Acquire a shared WinUSB connection.
        /// Returns a lease that must be disposed when finished.
        /// WinUsb remains open while any lease exists.
        /// </summary>
        public IDisposableConnection<TConnection> Acquire(string devicePath)
        {
            // Null, empty and whitespace-only paths are all rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(devicePath))
                throw new ArgumentNullException(nameof(devicePath));

            // Paths are upper-cased and also compared ignoring case, so "usb#a" and "USB#A" share
            // one entry. The factory always receives the upper-cased form.
            devicePath = devicePath.ToUpperInvariant();

            lock (_lock)
            {
                SharedConnection shared;

                // The factory runs while the lock is held. If it throws, nothing is stored and no
                // count changes.
                if (!_connections.TryGetValue(devicePath, out shared))
                {
                    shared = new SharedConnection
                    {
                        Key = devicePath,
                        Connection = _factory(devicePath),
                        RefCount = 0
                    };

                    _connections[devicePath] = shared;
                }

                shared.RefCount++;

                return new ConnectionLease(this, shared);
            }
        }

        private void Release(SharedConnection shared)
        {
            lock (_lock)
            {
                shared.RefCount--;

                if (shared.RefCount > 0)
                {
                    return;
                }

                // Close the WinUSB handle
                _connections.Remove(shared.Key);

                try
                {
                    shared.Connection.Dispose();
                }
                catch
                {
                }
            }
        }
    }   

}
