/*
 * Holds the connection choices and live connection status for a protocol connection device, and
 * raises PropertyChanged for each property whose value actually changes so a bound UI refreshes.
 * Only ConnectToSpecificDeviceSerial and RequestedSerialNumber are serialized; the rest are marked
 * JsonIgnore and are filled in at runtime by the device. Every setter returns early when the new
 * value equals the old one, with strings compared ordinally, so repeated writes from each update
 * tick do not raise events.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class StandardProtocolConnectionSettings : INotifyPropertyChanged
    {
        private bool enableSerialNumbers;
        private bool connectToSpecificDeviceSerial;
        private string requestedSerialNumber;
        private string connectedSerialNumber;
        private string connectedFirmwareVersion;
        private bool isConnected;
        private IEnumerable<string> serialNumbers;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Not saved; the owning device sets it from its constructor argument.
        /// </summary>
        [JsonIgnore]
        public bool EnableSerialNumbers
        {
            get => enableSerialNumbers;
            set
            {
                if (enableSerialNumbers == value) return;
                enableSerialNumbers = value;
                OnPropertyChanged(nameof(EnableSerialNumbers));
            }
        }

        public bool ConnectToSpecificDeviceSerial
        {
            get => connectToSpecificDeviceSerial;
            set
            {
                if (connectToSpecificDeviceSerial == value) return;
                connectToSpecificDeviceSerial = value;
                OnPropertyChanged(nameof(ConnectToSpecificDeviceSerial));
            }
        }

        public string RequestedSerialNumber
        {
            get => requestedSerialNumber;
            set
            {
                // Ordinal comparison, so values that differ only in case count as different serial
                // numbers.
                if (string.Equals(requestedSerialNumber, value, System.StringComparison.Ordinal)) return;
                requestedSerialNumber = value;
                OnPropertyChanged(nameof(RequestedSerialNumber));
            }
        }

        [JsonIgnore]
        public string ConnectedSerialNumber
        {
            get => connectedSerialNumber;
            set
            {
                if (string.Equals(connectedSerialNumber, value, System.StringComparison.Ordinal)) return;
                connectedSerialNumber = value;
                OnPropertyChanged(nameof(ConnectedSerialNumber));
            }
        }

        [JsonIgnore]
        public string ConnectedFirmwareVersion
        {
            get => connectedFirmwareVersion;
            set
            {
                if (string.Equals(connectedFirmwareVersion, value, System.StringComparison.Ordinal)) return;
                connectedFirmwareVersion = value;
                OnPropertyChanged(nameof(ConnectedFirmwareVersion));
            }
        }

        [JsonIgnore]
        public bool IsConnected
        {
            get => isConnected;
            set
            {
                if (isConnected == value) return;
                isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        [JsonIgnore]
        public IEnumerable<string> SerialNumbers
        {
            get => serialNumbers;
            set
            {
                // Uses object.Equals, so unless the sequence type overrides equality, a new
                // sequence with the same items still raises the event.
                if (Equals(serialNumbers, value)) return;
                serialNumbers = value;
                OnPropertyChanged(nameof(SerialNumbers));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Does nothing when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
