/*
 * Holds the saved SMC3 output settings with change notifications for the UI, and each setter skips
 * work when the value is unchanged. ForceResetAtConnection starts true, so a new configuration
 * asserts DTR at connection and waits 3 seconds after opening. The serial port setter also
 * refreshes the derived labels and tells the output that reserved ports changed.
 */
using System;
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using TaltaZa.Serial;
using static Simhub.Plugins.Motion.Models.PropertyNames;

namespace SimHub.Plugins.Motion.Outputs.SMC3
{
    public class SMC3OutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings, IDebugLoggableSerialPortSettings
    {
        private bool _EnableDataLogging;
        private string _CurrentLoggingFile;
        private string _SerialPort;
        private bool _ForceResetAtConnection = true;

        public bool EnableDataLogging
        {
            get => _EnableDataLogging;
            set
            {
                if (_EnableDataLogging == value) return;
                _EnableDataLogging = value;
                RaisePropertyChanged(PropertyNames.EnableDataLogging);
            }
        }
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => _CurrentLoggingFile;
            set
            {
                if (string.Equals(_CurrentLoggingFile, value, StringComparison.Ordinal)) return;
                _CurrentLoggingFile = value;
                RaisePropertyChanged(PropertyNames.CurrentLoggingFile);
            }
        }
        [JsonIgnore]
        public string LoggingName => SerialPort;

        /// <summary>
        /// The 3 matches the three axis placeholders in the SMC3 update command.
        /// </summary>
        public SMC3OutputSettings() : base(true, 3)
        {
        }

        public bool ForceResetAtConnection
        {
            get => _ForceResetAtConnection;
            set
            {
                if (_ForceResetAtConnection == value) return;
                _ForceResetAtConnection = value;
                RaisePropertyChanged(PropertyNames.ForceResetAtConnection);
            }
        }


        public string SerialPort
        {
            get => _SerialPort;
            set
            {
                if (string.Equals(_SerialPort, value, StringComparison.Ordinal)) return;
                _SerialPort = value;
                // LoggingName and PortDescription read SerialPort, so their bindings need a
                // notification whenever it changes.
                RaisePropertyChanged(PropertyNames.LoggingName);
                RaisePropertyChanged(PropertyNames.PortDescription);
                OnSerialPortChanged();
                RaisePropertyChanged(PropertyNames.SerialPort);
            }
        }
        public void OnSerialPortChanged()
        {
            // Does nothing while no output is attached.
            this.Output?.RaiseReservedSerialPortsChanged();
        }
        /// <summary>
        /// Accepts every serial port.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description) => true;

        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";
    }
}
