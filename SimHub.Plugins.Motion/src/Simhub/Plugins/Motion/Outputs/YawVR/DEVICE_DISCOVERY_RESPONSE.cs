/*
 * Holds one device discovery reply as five observable properties: simulator ID, name, TCP server
 * port, status and IP address. The setters are internal, so code outside the assembly can only
 * read them. Each setter raises PropertyChanged only when the stored value actually changes, so
 * bound views refresh without redundant events.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    /// <summary>
    /// Device Discovery response
    /// </summary>
    public class DEVICE_DISCOVERY_RESPONSE : INotifyPropertyChanged
    {
        public string SimulatorID
        {
            get => _simulatorID;
            internal set
            {
                // Ordinal comparison is case-sensitive, so changing "Ready" to "ready" counts as a
                // change and notifies, while setting null over null returns early.
                if (string.Equals(_simulatorID, value, StringComparison.Ordinal))
                {
                    return;
                }

                _simulatorID = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SimulatorID)));
            }
        }

        private string _simulatorID;
        public string SimulatorName
        {
            get => _simulatorName;
            internal set
            {
                if (string.Equals(_simulatorName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _simulatorName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SimulatorName)));
            }
        }

        private string _simulatorName;
        /// <summary>
        /// The port is kept as text and not parsed here, so any string, even a non-numeric one, is
        /// stored as given.
        /// </summary>
        public string TCPServerPort
        {
            get => _tCPServerPort;
            internal set
            {
                if (string.Equals(_tCPServerPort, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tCPServerPort = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TCPServerPort)));
            }
        }

        private string _tCPServerPort;
        public string Status
        {
            get => _status;
            internal set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                {
                    return;
                }

                _status = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        private string _status;
        public IPAddress IPAddress
        {
            get => _iPAddress;
            internal set
            {
                // Static object.Equals tolerates null on either side, and IPAddress compares by
                // address value, so assigning a new instance with the same address raises no
                // event.
                if (Equals(_iPAddress, value))
                {
                    return;
                }

                _iPAddress = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IPAddress)));
            }
        }

        private IPAddress _iPAddress;

        /// <summary>
        /// Applies NonSerialized to the event's backing delegate field, so subscribers are not
        /// serialized along with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers this does nothing; handlers run synchronously on the thread that
            // called the setter.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
