// Stand-in for Windows.Devices.Enumeration (device watchers); only what SimHub.Bluetooth calls. The
// watcher lists the Bluetooth LE devices of StandInRadio, all of which count as unpaired.
using System;
using System.Collections.Generic;
using Windows.Devices.Bluetooth;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint = 5
    }

    public class DeviceInformation
    {
        internal DeviceInformation(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }
    }

    public class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>
    /// Once started, reports every device in range as added, then each later advertisement of a known
    /// device as an update, until stopped. Events come on a thread-pool thread, one at a time.
    /// </summary>
    public class DeviceWatcher
    {
        private readonly object eventLock = new object();
        private readonly HashSet<string> reported = new HashSet<string>();
        private bool started;

        internal DeviceWatcher() { }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public void Start()
        {
            lock (eventLock)
            {
                if (started)
                    throw new InvalidOperationException("The watcher is already started.");
                started = true;
                reported.Clear();
            }
            StandInRadio.Advertised += OnAdvertised;
            StandInRadio.Dispatch(() =>
            {
                foreach (var device in StandInRadio.InRange)
                    OnAdvertised(device);
            });
        }

        public void Stop()
        {
            StandInRadio.Advertised -= OnAdvertised;
            lock (eventLock)
            {
                if (!started)
                    return;
                started = false;
            }
            StandInRadio.Dispatch(() => Stopped?.Invoke(this, null));
        }

        private void OnAdvertised(StandInDevice device)
        {
            StandInRadio.Dispatch(() =>
            {
                lock (eventLock)
                {
                    if (!started)
                        return;
                    if (reported.Add(device.Id))
                        Added?.Invoke(this, new DeviceInformation(device.Id));
                    else
                        Updated?.Invoke(this, new DeviceInformationUpdate(device.Id));
                }
            });
        }
    }
}
