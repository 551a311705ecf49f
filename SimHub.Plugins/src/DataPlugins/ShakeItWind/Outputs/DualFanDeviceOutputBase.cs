/*
 * Holds the state of one two-fan USB device: its serial number, whether it is present, an identify
 * flag, the live fan output handle, and two channel mappings. Each setter raises PropertyChanged
 * only when the value actually changes. The first mapping defaults to Left and the second to
 * Right.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class DualFanDeviceOutputBase:INotifyPropertyChanged
    {
        private bool _isConnected;
        private string _serialNumber;
        private bool _identify;
        private IFanUSBOutput _output;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected == value) return;
                _isConnected = value;
                OnPropertyChanged();
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                // Uses an ordinal comparison, so serials that differ only by case count as
                // different devices.
                if (string.Equals(_serialNumber, value, System.StringComparison.Ordinal)) return;
                _serialNumber = value;
                OnPropertyChanged();
            }
        }

        public bool Identify
        {
            get => _identify;
            // Only code in this assembly can switch identify mode on or off.
            internal set
            {
                if (_identify == value) return;
                _identify = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The open device handle is runtime-only and is never written to JSON.
        /// </summary>
        [JsonIgnore]
        public IFanUSBOutput Output
        {
            get => _output;
            set
            {
                if (Equals(_output, value)) return;
                _output = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The mapping objects themselves are fixed; role changes are made by setting Role on them
        /// in place.
        /// </summary>
        public ChannelMapping ChannelMapping1 { get; } = new ChannelMapping() { Role = Role.Left };
        public ChannelMapping ChannelMapping2 { get; } = new ChannelMapping() { Role = Role.Right };

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
