/*
 * Lets one remote client at a time, named by a string id, take over a simulated motion state, and
 * releases control when that client stops sending keepalives. Enable(id) claims control if it is
 * free or already held by that id, then starts the base aggregator and a single background loop.
 * Every 50 ms that loop disables the aggregator once more than 2 seconds have passed without a
 * keepalive. Enable and KeepAlive from the owner refresh the timestamp. The shared fields are
 * changed under lockobj. The parameterless Enable throws, so control only starts through an id.
 */
using SimHub.Motion;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry;
using System;
using System.Threading.Tasks;

namespace SimHub.Plugins.Motion.Models
{
    public class RemoteSimulatedMotionStateAggregator : SimulatedMotionStateAggregator
    {
        private object lockobj = new object();

        public string RemoteId { get => remoteId; private set { if (string.Equals(remoteId, value, StringComparison.Ordinal)) return; remoteId = value; } }
        string remoteId;
        /// <summary>
        /// This starts at DateTime.MinValue, so the first Enable always finds it expired and calls
        /// Disable before claiming.
        /// </summary>
        public DateTime lastKeepalive;

        Task kaTask;
        public void Enable(string id)
        {
            lock (lockobj)
            {
                // An owner that has gone silent is dropped first, so a different id can take over
                // once 2 seconds pass without a keepalive.
                if ((DateTime.UtcNow - lastKeepalive).TotalSeconds > 2)
                {
                    Disable();
                }
                // While a live owner holds control, a call from another id changes nothing and
                // records no keepalive.
                if (RemoteId == null || RemoteId == id)
                {
                    RemoteId = id;
                    if (!IsEnabled)
                    {
                        MotionLogging.Current.Info("Remote manual control started " + id);
                        // The null-coalescing assignment creates the watchdog only once. Its loop
                        // has no exit and runs for the life of the process.
                        kaTask = kaTask ?? Task.Run(async () =>
                        {
                            while (true)
                            {
                                if (IsEnabled)
                                {
                                    lock (lockobj)
                                    {
                                        // The check runs under the same lock as Enable. The window
                                        // between base.Enable and the keepalive update in Enable
                                        // can therefore never be seen as expired.
                                        if ((DateTime.UtcNow - lastKeepalive).TotalSeconds > 2)
                                        {
                                            Disable();
                                        }
                                    }
                                }
                                await Task.Delay(50);
                            }
                        });
                        base.Enable();
                    }
                }
                // An Enable call counts as a keepalive only for the owning remote.
                if (RemoteId == id)
                {
                    lastKeepalive = DateTime.UtcNow;
                }
            }
        }

        public void KeepAlive(string id)
        {
            lock (lockobj)
            {
                if (RemoteId == id)
                {
                    lastKeepalive = DateTime.UtcNow;
                }
            }
        }

        public override void Disable()
        {
            lock (lockobj)
            {
                if (IsEnabled)
                {
                    MotionLogging.Current.Info("Remote manual control stopped " + RemoteId);
                }
                // The owner is cleared even when not enabled, which frees the slot for any id.
                RemoteId = null;
                base.Disable();
            }
        }
        public override void Enable() => throw new NotSupportedException();

        public override GroupedMotionState GetState(Contracts.ITimeData lastDt, Simhub.Plugins.Motion.Settings.MotionDevice device)
        {
            var res = base.GetState(lastDt, device);
            // The owner's id is appended to the base kind. With no owner only "Remote" is
            // appended.
            res.StateKind += $"Remote{RemoteId}";
            return res;
        }
    }
}
