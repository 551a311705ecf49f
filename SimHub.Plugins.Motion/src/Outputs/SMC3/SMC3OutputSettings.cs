/*
 * Persisted settings for the three-axis SMC3 output. Setters skip equal values and otherwise raise
 * property-changed notifications. JsonIgnore keeps the logging file, LoggingName and
 * PortDescription out of the saved JSON. ForceResetAtConnection starts true, so new settings get
 * DTR enabled and the 3-second post-open wait in SMC3Output unless the user turns it off.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.SMC3
{
    public class SMC3OutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings
    {
        /// <summary>
        /// The 3 here matches the three axes named in the output's update command template.
        /// </summary>
        public SMC3OutputSettings() : base(true, 3)
        {
        }
        private bool _enableDataLogging;
        public bool EnableDataLogging
        {
            get { return _enableDataLogging; }
            set
            {
                if (_enableDataLogging == value)
                {
                    return;
                }
                _enableDataLogging = value;
                RaisePropertyChanged();
            }
        }

        private string _currentLoggingFile;
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get { return _currentLoggingFile; }
            set
            {
                if (string.Equals(_currentLoggingFile, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _currentLoggingFile = value;
                RaisePropertyChanged();
            }
        }

        [JsonIgnore] 
        public string LoggingName => SerialPort;

        /// <summary>
        /// SMC3Output reads this both to set DTR before opening and to decide on the wait after
        /// opening.
        /// </summary>
        private bool _forceResetAtConnection = true;
        public bool ForceResetAtConnection
        {
            get { return _forceResetAtConnection; }
            set
            {
                if (_forceResetAtConnection == value)
                {
                    return;
                }
                _forceResetAtConnection = value;
                RaisePropertyChanged();
            }
        }

        private string _serialPort;
        public string SerialPort
        {
            get { return _serialPort; }
            set
            {
                if (string.Equals(_serialPort, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                // Re-announces LoggingName and PortDescription, both derived from this value, then
                // asks Output, when present, to refresh its reserved ports.
                _serialPort = value;
                RaisePropertyChanged(nameof(LoggingName));
                RaisePropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                RaisePropertyChanged();
            }
        }

        public void OnSerialPortChanged()
        {
            Output?.RaiseReservedSerialPortsChanged();
        }
        
        public bool FilterSerialPort(SerialPortDescription description)
        {
            return true;
        }

        [JsonIgnore] 
        public string PortDescription => SerialPort ?? "Unset";
    }
}
