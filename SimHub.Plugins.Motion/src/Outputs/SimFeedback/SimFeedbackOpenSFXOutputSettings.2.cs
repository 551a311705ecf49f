/*
 * Holds the saved settings for the OpenSFX output: the serial port, data logging and three
 * controller speed parameters. Each setter raises a change notification only when its value
 * actually changes. The serial port setter also refreshes the derived LoggingName and
 * PortDescription and notifies the owning output that reserved ports changed. The acceleration and
 * speed values are sent as they are in the "14" command before motion starts.
 */
using System;
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using TaltaZa.Serial;
using static Simhub.Plugins.Motion.Models.PropertyNames;

namespace SimHub.Plugins.Motion.Outputs.SimFeedback
{
    public class SimFeedbackOpenSFXOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings, IDebugLoggableSerialPortSettings
    {
        private bool _EnableDataLogging;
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

        /// <summary>
        /// The 4 matches the four axes written in each update frame.
        /// </summary>
        public SimFeedbackOpenSFXOutputSettings() : base(false, 4)
        {
        }

        private string _SerialPort;
        public string SerialPort
        {
            get => _SerialPort;
            set
            {
                if (string.Equals(_SerialPort, value, StringComparison.Ordinal)) return;
                _SerialPort = value;
                // LoggingName and PortDescription both read SerialPort, so bindings to them are
                // refreshed alongside the port itself.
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

        private string _CurrentLoggingFile;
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
        /// Accepts every serial port.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description) => true;

        /// <summary>
        /// Default 34, sent as the first value of
        /// "14,&lt;acceleration&gt;,&lt;min&gt;,&lt;max&gt;;" with no range check in this class.
        /// </summary>
        private int _ControllerAcceleration = 34;
        public int ControllerAcceleration
        {
            get => _ControllerAcceleration;
            set
            {
                if (_ControllerAcceleration == value) return;
                _ControllerAcceleration = value;
                RaisePropertyChanged(PropertyNames.ControllerAcceleration);
            }
        }

        /// <summary>
        /// Default 20, the second value of the "14" command.
        /// </summary>
        private int _ControllerMinSpeed = 20;
        public int ControllerMinSpeed
        {
            get => _ControllerMinSpeed;
            set
            {
                if (_ControllerMinSpeed == value) return;
                _ControllerMinSpeed = value;
                RaisePropertyChanged(PropertyNames.ControllerMinSpeed);
            }
        }

        /// <summary>
        /// Default 89, the third value of the "14" command.
        /// </summary>
        private int _ControllerMaxSpeed = 89;
        public int ControllerMaxSpeed
        {
            get => _ControllerMaxSpeed;
            set
            {
                if (_ControllerMaxSpeed == value) return;
                _ControllerMaxSpeed = value;
                RaisePropertyChanged(PropertyNames.ControllerMaxSpeed);
            }
        }

        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";
    }
}
