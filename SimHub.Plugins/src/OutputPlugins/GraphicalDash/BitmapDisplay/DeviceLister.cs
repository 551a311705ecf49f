/*
 * Collects device ids from any thread into a lock-guarded dictionary keyed by id. Listing returns
 * a sorted, duplicate-free copy.
 */
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    public class DeviceLister
    {
        private Dictionary<string, string> knownDevices = new Dictionary<string, string>();

        public void AddKnownDevice(string id)
        {
            lock (knownDevices)
            {
                // Adding the same id again overwrites its entry, so it is listed once.
                knownDevices[id] = id;
            }
        }

        public List<string> GetKnownDevices()
        {
            lock (knownDevices)
            {
                // The list is built under the lock, so callers get a snapshot they can use freely.
                return knownDevices.Select(i => i.Value).Distinct().OrderBy(i => i).ToList();
            }
        }
    }
}
