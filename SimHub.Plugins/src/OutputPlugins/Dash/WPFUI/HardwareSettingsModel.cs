/*
 * Holds the hardware settings page state as bindable properties: connected devices, scan statuses,
 * matrix fonts, per-device USB settings, plugin settings, speed modes and the full-scan flag. Each
 * setter ignores a value equal to the current one and otherwise raises PropertyChanged with the
 * property's name. NoConnectedDevices is derived from ConnectedDevices, so that setter announces
 * both.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SerialDash;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    public class HardwareSettingsModel : INotifyPropertyChanged
    {
        private List<DeviceDetails> _connectedDevices;

        /// <summary>
        /// Starts as an empty collection, unlike the other reference fields, which stay null until
        /// assigned.
        /// </summary>
        private ObservableCollection<ScanStatus> _devicesScan = new ObservableCollection<ScanStatus>();

        private List<string> _matrixFonts;

        private ObservableCollection<PDashSettings> _multipleUsbSettings;

        private SerialDashPluginSettings _settings;

        private IEnumerable<KeyValuePair<int, int>> _speedModes;

        private bool _fullScanInProgress;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<DeviceDetails> ConnectedDevices
        {
            get
            {
                return _connectedDevices;
            }
            set
            {
                // For lists, object.Equals compares references, so changing items in the same list
                // and assigning it again raises no notification.
                if (object.Equals(_connectedDevices, value))
                {
                    return;
                }
                _connectedDevices = value;
                // NoConnectedDevices has no setter of its own, so its change is raised here
                // whenever the device list is replaced.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NoConnectedDevices)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectedDevices)));
            }
        }

        public ObservableCollection<ScanStatus> DevicesScan
        {
            get
            {
                return _devicesScan;
            }
            set
            {
                if (object.Equals(_devicesScan, value))
                {
                    return;
                }
                _devicesScan = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DevicesScan)));
            }
        }

        public List<string> MatrixFonts
        {
            get
            {
                return _matrixFonts;
            }
            set
            {
                if (object.Equals(_matrixFonts, value))
                {
                    return;
                }
                _matrixFonts = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MatrixFonts)));
            }
        }

        public ObservableCollection<PDashSettings> MultipleUsbSettings
        {
            get
            {
                return _multipleUsbSettings;
            }
            // Only code in this assembly can replace the collection; changes to its items are
            // still reported through ObservableCollection's own collection events.
            internal set
            {
                if (object.Equals(_multipleUsbSettings, value))
                {
                    return;
                }
                _multipleUsbSettings = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MultipleUsbSettings)));
            }
        }

        public SerialDashPluginSettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                if (object.Equals(_settings, value))
                {
                    return;
                }
                _settings = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Settings)));
            }
        }

        public IEnumerable<KeyValuePair<int, int>> SpeedModes
        {
            get
            {
                return _speedModes;
            }
            internal set
            {
                if (object.Equals(_speedModes, value))
                {
                    return;
                }
                _speedModes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SpeedModes)));
            }
        }

        public bool FullScanInProgress
        {
            get
            {
                return _fullScanInProgress;
            }
            internal set
            {
                if (_fullScanInProgress == value)
                {
                    return;
                }
                _fullScanInProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FullScanInProgress)));
            }
        }

        /// <summary>
        /// Left out of JSON because it is computed. A null device list counts as none, so both null
        /// and an empty list give true.
        /// </summary>
        [JsonIgnore]
        public bool NoConnectedDevices
        {
            get
            {
                int? deviceCount = ConnectedDevices?.Count;
                return deviceCount.GetValueOrDefault() == 0;
            }
        }

        /// <summary>
        /// Returns the shared CH340WarningSettings instance rather than a per-model value, and is
        /// likewise left out of JSON.
        /// </summary>
        [JsonIgnore]
        public CH340WarningSettings CH340Warning { get { return CH340WarningSettings.Instance; } }

    }
}
