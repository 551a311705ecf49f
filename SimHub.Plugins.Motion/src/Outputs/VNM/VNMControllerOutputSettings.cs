/*
 * Settings for the VNM output: a logging switch, a log file path left out of JSON, and a serial
 * port. Each setter raises a change notification only when the value really changes. Setting the
 * port also tells the attached output that the reserved ports changed.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using System;
using System.IO.Ports;

namespace SimHub.Plugins.Motion.Outputs.VNM
{
    public class VNMControllerOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings
    {
        private bool _enableDataLogging;
        private string _currentLoggingFile;
        private string _serialPort;

        public VNMControllerOutputSettings()
            : base(false, 9)
        {
        }

        /// <summary>
        /// Accepts a port only when its description matches the pair 1155 and 41949, as decided by
        /// Matches.
        /// </summary>
        public bool FilterSerialPort(TaltaZa.Serial.SerialPortDescription description)
        {
            return description.Matches(1155, 41949);
        }

        public bool EnableDataLogging
        {
            get => _enableDataLogging;
            set
            {
                if (_enableDataLogging == value) return;
                _enableDataLogging = value;
                RaisePropertyChanged(nameof(EnableDataLogging));
            }
        }

        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => _currentLoggingFile;
            set
            {
                // The comparison is ordinal, so a path that differs only in letter case counts as
                // a change.
                if (string.Equals(_currentLoggingFile, value, StringComparison.Ordinal)) return;
                _currentLoggingFile = value;
                RaisePropertyChanged(nameof(CurrentLoggingFile));
            }
        }

        public string SerialPort
        {
            get => _serialPort;
            set
            {
                if (string.Equals(_serialPort, value, StringComparison.Ordinal)) return;
                _serialPort = value;
                // PortDescription is derived from SerialPort, so its change is raised here. The
                // output is then notified before SerialPort's own event.
                RaisePropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                RaisePropertyChanged(nameof(SerialPort));
            }
        }
        public void OnSerialPortChanged()
        {
            Output?.RaiseReservedSerialPortsChanged();
        }
        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";
    }
}
