/*
 * Maps each key to a set of connection ids, so one key can own several live connections at once.
 * Add creates the set on first use and Remove drops it once its last id goes, so every key left in
 * the dictionary has at least one id. Add, GetConnections and Remove each take the dictionary lock
 * before the set's lock, always in that order.
 */
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Web
{
    public class ConnectionMapping<T>
    {
        private readonly Dictionary<T, HashSet<string>> _connections =
            new Dictionary<T, HashSet<string>>();

        /// <summary>
        /// Counts keys, not connections, and reads without taking the lock.
        /// </summary>
        public int Count
        {
            get { return _connections.Count; }
        }

        public void Add(T key, string connectionId)
        {
            lock (_connections)
            {
                HashSet<string> connections;
                // The set is created and stored before the id is added.
                if (!_connections.TryGetValue(key, out connections))
                {
                    connections = new HashSet<string>();
                    _connections.Add(key, connections);
                }

                // The inner lock guards the set itself, which GetConnections copies under it.
                lock (connections)
                {
                    // A duplicate id for the same key is ignored by the HashSet, so adding it
                    // twice needs only one Remove.
                    connections.Add(connectionId);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the set taken under the lock; an
        /// unknown key yields an empty sequence.
        /// </summary>
        public IEnumerable<string> GetConnections(T key)
        {
            lock (_connections)
            {
                HashSet<string> connections;
                if (_connections.TryGetValue(key, out connections))
                {
                    lock (connections)
                    {
                        return connections.ToList();
                    }
                }
            }

            return Enumerable.Empty<string>();
        }

        public void Remove(T key, string connectionId)
        {
            lock (_connections)
            {
                HashSet<string> connections;
                if (!_connections.TryGetValue(key, out connections))
                {
                    return;
                }

                lock (connections)
                {
                    // Removing an id the set does not hold changes nothing.
                    connections.Remove(connectionId);

                    // Example: a key holding only "a" loses "a", the count reaches zero, and the
                    // key itself is removed, so Count drops by one.
                    if (connections.Count == 0)
                    {
                        _connections.Remove(key);
                    }
                }
            }
        }
    }
}
