/*
 * Bindable state for one HSR output device: connection, serial number, linked output, identify
 * flag and channel mapping. Each setter raises PropertyChanged only when the value really changes.
 * Serial numbers are compared ordinally, so case differences count as changes. The output is
 * compared with object Equals. Identify can be set only from inside the assembly.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class HSROutputDevice : INotifyPropertyChanged
    {
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected == value) return;
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal)) return;
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        public ShakeItV3.HSROutput? Output
        {
            get => _output;
            set
            {
                if (Equals(_output, value)) return;
                _output = value;
                OnPropertyChanged(nameof(Output));
            }
        }

        public bool Identify
        {
            get => _identify;
            internal set
            {
                if (_identify == value) return;
                _identify = value;
                OnPropertyChanged(nameof(Identify));
            }
        }

        /// <summary>
        /// The mapping object is created once with the Center role and cannot be replaced. Only its
        /// contents can change.
        /// </summary>
        public ChannelMapping ChannelMapping { get; } = new ChannelMapping { Role = Role.Center };

        /// <summary>
        /// The attribute targets the event's backing field, so subscribers are left out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _isConnected;
        private ShakeItV3.HSROutput? _output;
        private string? _serialNumber;
        private bool _identify;
    }
}
