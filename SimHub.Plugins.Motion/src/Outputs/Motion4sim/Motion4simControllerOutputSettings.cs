/*
 * Persisted settings for the eight-axis controller output. Each setter returns early on an equal
 * value and otherwise raises a property-changed notification, so bindings hear only of real
 * changes. JsonIgnore keeps the logging file and the two values derived from SerialPort out of the
 * saved JSON.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.Motion4sim
{
    public class Motion4simControllerOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings
    {
        /// <summary>
        /// The 8 passed to the base equals the output's ProtocolAxis of 8.
        /// </summary>
        public Motion4simControllerOutputSettings() : base(true, 8)
        {
        }
        /// <summary>
        /// Accepts any port description, so this filter excludes no port.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description)
        {
            return true;
        }
        #region DataLogging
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
                // Ordinal comparison treats null and null as equal, so assigning null again raises
                // nothing.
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
                _serialPort = value;
                // LoggingName and PortDescription are both computed from SerialPort, so they are
                // re-announced here. Output may be null, and then no reserved-port refresh
                // happens.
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
        #endregion

        /// <summary>
        /// Only null shows as Unset; an empty string is passed through unchanged.
        /// </summary>
        [JsonIgnore] public string PortDescription => SerialPort ?? "Unset";
        private bool _calibrateAndPutOnlineAtStart;
        public bool CalibrateAndPutOnlineAtStart
        {
            get { return _calibrateAndPutOnlineAtStart; }
            set
            {
                if (_calibrateAndPutOnlineAtStart == value) return;
                _calibrateAndPutOnlineAtStart = value;
                RaisePropertyChanged();
            }
        }
    }
}
