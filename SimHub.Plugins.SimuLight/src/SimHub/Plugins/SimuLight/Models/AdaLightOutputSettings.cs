/*
 * Holds the saved options for one serial LED output, along with color processing, scene correction
 * and color correction objects that are created once and exposed read-only. Each settable property
 * raises PropertyChanged only when its value really changes, so writing the same value again
 * refreshes no bindings. IsConnected is left out of JSON because it reflects live state, not
 * configuration.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Simhub.Plugins.SimuLight.Core.Colors;
using Newtonsoft.Json;

namespace Simhub.Plugins.SimuLight.Models
{
    public class AdaLightOutputSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Get-only and created with the instance, so callers always share these objects; they
        /// cannot be swapped for others.
        /// </summary>
        public ColorProcessor ColorProcessor { get; } = new();
        public SceneCorrectionSettings SceneCorrectionSettings { get; } = new();
        public ColorCorrectionSettings ColorCorrectionSettings { get; } = new();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IsEnabled

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region SerialPortName

        private string _serialPortName;

        public string SerialPortName
        {
            get { return _serialPortName; }
            set
            {
                // string.Equals treats two nulls as equal, so clearing a port name that is already
                // null raises no notification.
                if (string.Equals(_serialPortName, value)) return;
                _serialPortName = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region LedCount

        /// <summary>
        /// No range check: zero or a negative count is stored as given.
        /// </summary>
        private int _ledCount;

        public int LedCount
        {
            get { return _ledCount; }
            set
            {
                if (_ledCount == value) return;
                _ledCount = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region IsConnected

        private bool _isConnected;

        [JsonIgnore]
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected == value) return;
                _isConnected = value;
                OnPropertyChanged();
            }
        }

        #endregion
    }
}
