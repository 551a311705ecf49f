/*
 * Holds the VNM output's user settings: actuator ordering from the base, a data-logging switch,
 * the chosen serial port and the current log file name. Each setter returns early when the value
 * is unchanged, so change notifications fire only on real changes. A port change also notifies the
 * derived PortDescription and asks the owning output, if one is set, to raise its reserved-ports
 * change. Port filtering accepts only descriptions that match the two fixed identifiers.
 */
using System;
using System.IO.Ports;
using Newtonsoft.Json;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.VNM {
    public class VNMControllerOutputSettings : Simhub.Plugins.Motion.Models.ActuatorOrderingSettingsBase, ISerialPortSettings {
        private bool _enableDataLogging;

        private string _currentLoggingFilename;

        private string _serialPort;

        /// <summary>
        /// Passes false and 9 to the ordering base; 9 equals the output's ProtocolAxis.
        /// </summary>
        public VNMControllerOutputSettings() : base (false, 9) {
        }

        public bool FilterSerialPort (SerialPortDescription description) => description.Matches (0x0483, 0xA3DD);

        public bool EnableDataLogging
        {
            get => _enableDataLogging;
            set
            {
                if (_enableDataLogging == value)
                {
                    return;
                }

                _enableDataLogging = value;
                OnPropertyChanged(nameof(EnableDataLogging));
            }
        }

        /// <summary>
        /// Marked JsonIgnore, so the log file name is never written to JSON.
        /// </summary>
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => _currentLoggingFilename;
            set
            {
                // With ordinal comparison, two nulls count as equal and a case-only difference
                // counts as a change.
                if (string.Equals(_currentLoggingFilename, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentLoggingFilename = value;
                OnPropertyChanged(nameof(CurrentLoggingFile));
            }
        }

        public string SerialPort
        {
            get => _serialPort;
            set
            {
                if (string.Equals(_serialPort, value, StringComparison.Ordinal))
                {
                    return;
                }

                _serialPort = value;
                // PortDescription is derived from SerialPort, so it is notified first, then the
                // owning output, and SerialPort's own notification comes last.
                OnPropertyChanged(nameof(PortDescription));
                OnSerialPortChanged ();
                OnPropertyChanged(nameof(SerialPort));
            }
        }

        public void OnSerialPortChanged () {
            // If Output is null, no notification is sent.
            Output?.RaiseReservedSerialPortsChanged();
        }

        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";
    }
}
