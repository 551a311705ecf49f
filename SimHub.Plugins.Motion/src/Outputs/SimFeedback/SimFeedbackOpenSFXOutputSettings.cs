/*
 * Persisted settings for the four-axis OpenSFX output. Setters skip equal values and otherwise
 * raise property-changed notifications. JsonIgnore keeps the logging file, LoggingName and
 * PortDescription out of the saved JSON. The three controller values are sent to the device once
 * per motion start in a single "14" command, in the order acceleration, minimum speed, maximum
 * speed.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.SimFeedback
{
    public class SimFeedbackOpenSFXOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings
    {
        /// <summary>
        /// The 4 matches the four axis values SimFeedbackOpenSFXOutput puts in each position
        /// message.
        /// </summary>
        public SimFeedbackOpenSFXOutputSettings() : base(false, 4)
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
                // LoggingName and PortDescription read this value, so both are re-announced.
                // Output may be null, and then no reserved-port refresh occurs.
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

        [JsonIgnore] public string LoggingName => SerialPort;
        /// <summary>
        /// Accepts every port description, so this filter excludes nothing.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description)
        {
            return true;
        }

        /// <summary>
        /// Defaults to 34. The setters do no range check, so any int set here is sent unchanged as
        /// the first number of the "14" command.
        /// </summary>
        private int _controllerAcceleration = 34;
        public int ControllerAcceleration
        {
            get => _controllerAcceleration;
            set
            {
                if (_controllerAcceleration == value)
                {
                    return;
                }
                _controllerAcceleration = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Defaults to 20 and is sent as the second number of the "14" command.
        /// </summary>
        private int _controllerMinSpeed = 20;
        public int ControllerMinSpeed
        {
            get => _controllerMinSpeed;
            set
            {
                if (_controllerMinSpeed == value)
                {
                    return;
                }
                _controllerMinSpeed = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Defaults to 89 and is sent as the third number; nothing here requires it to exceed
        /// ControllerMinSpeed.
        /// </summary>
        private int _controllerMaxSpeed = 89;
        public int ControllerMaxSpeed
        {
            get => _controllerMaxSpeed;
            set
            {
                if (_controllerMaxSpeed == value)
                {
                    return;
                }
                _controllerMaxSpeed = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only a null port shows as Unset; an empty string stays empty.
        /// </summary>
        [JsonIgnore] public string PortDescription => SerialPort ?? "Unset";
    }
}
