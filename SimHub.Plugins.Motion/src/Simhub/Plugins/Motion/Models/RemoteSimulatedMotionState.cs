using SimHub.Motion;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace SimHub.Plugins.Motion.Models
{
    /// <summary>
    /// Manual control held by one remote at a time; it ends when no keepalive arrives for more than
    /// two seconds.
    /// </summary>
    public class RemoteSimulatedMotionState : SimulatedMotionState
    {
        private string _remoteId;
        private object lockobj = new object();

        public RemoteSimulatedMotionState()
        {
            AutoMotionStateSettings = new AutoMotionStateSettings();
        }

        // called by the remote simulator with its id
        public void Enable(string id)
        {
            lock (lockobj)
            {
                // stop if no data for 2 seconds have passed 
                if ((DateTime.UtcNow - lastKeepalive).TotalSeconds > 2)
                {
                    Disable();
                }

                // accept keepalive from given remote or start control with new remote
                // remote id must be passed otherwise keep alives from other remotes will keep active
                if (RemoteId == null || RemoteId == id)
                {
                    RemoteId = id;

                    if (!IsEnabled) 
                    {
                        MotionLogging.Current.Info("Remote manual control started " + id);
                        // One watchdog loop is started once and reused; it runs for the object's
                        // lifetime and only checks while enabled.
                        kaTask = kaTask ?? Task.Run(async () => 
                        { 
                            // check last keepalive every 50ms
                            // log only when running to avoid spam on log
                            while (true)
                            {
                                if (IsEnabled)
                                {
                                    // Same lock as Enable and KeepAlive, so the timestamp cannot
                                    // change between the check and Disable.
                                    lock (lockobj)
                                    {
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

                // remote always sends data, set keepalive timestamp for the owning remote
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
                // Only the owning remote can extend the session; others are ignored.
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
                // Clearing the owner frees control for whichever remote calls Enable next.
                RemoteId = null;
                base.Disable();
            }
        }

        // do not call default enable - requires a remote id to be set
        public override void Enable()
        {
            // Always throws; Enable(string) must be used so a remote id is recorded.
            throw new NotSupportedException();
        }

        public string RemoteId
        {
            get => _remoteId;
            private set
            {
                if (string.Equals(_remoteId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remoteId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RemoteId)));
            }
        }

        /// <summary>
        /// Compared against UtcNow, so it must be stored in UTC.
        /// </summary>
        public DateTime lastKeepalive;
        private Task kaTask;
    }
}
