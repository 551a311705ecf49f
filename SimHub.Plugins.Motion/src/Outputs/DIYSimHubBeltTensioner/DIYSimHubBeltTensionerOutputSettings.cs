/*
 * Holds the settings for the belt tensioner output, with each setter raising a property change
 * only when the value actually differs. The stepper frequency and acceleration default to 24000
 * and 60000, and these are the values StartInternal sends to the controller. A port change also
 * refreshes the properties derived from it and notifies the owning output.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using TaltaZa.Serial;
using System.ComponentModel;
using System.Windows;

namespace SimHub.Plugins.Motion.Outputs.DIYSimHubBeltTensioner
{
    public class DIYSimHubBeltTensionerOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings
    {
        private bool enableDataLogging;
        private string currentLoggingFile;
        private string serialPort;
        private int stepperFrequency = 24_000;
        private int stepperAcceleration = 60_000;

        /// <summary>
        /// Passes false and 2 to the ordering settings base.
        /// </summary>
        public DIYSimHubBeltTensionerOutputSettings() : base(false, 2)
        {
        }

        public bool EnableDataLogging
        {
            get => enableDataLogging;
            set
            {
                if (enableDataLogging != value)
                {
                    enableDataLogging = value;
                    OnPropertyChanged(nameof(EnableDataLogging));
                }
            }
        }

        /// <summary>
        /// Excluded from JSON, so this value is held only for the current session.
        /// </summary>
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => currentLoggingFile;
            set
            {
                if (!string.Equals(currentLoggingFile, value))
                {
                    currentLoggingFile = value;
                    OnPropertyChanged(nameof(CurrentLoggingFile));
                }
            }
        }

        [JsonIgnore]
        public string LoggingName => SerialPort;

        /// <summary>
        /// Every serial port description is accepted.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description) => true;

        public string SerialPort
        {
            get => serialPort;
            // LoggingName and PortDescription are computed from this field, so their change
            // notifications are raised here as well. The output is told about a possible change in
            // reserved ports, which is skipped when Output is null.
            set
            {
                if (!string.Equals(serialPort, value))
                {
                    serialPort = value;
                    OnPropertyChanged(nameof(LoggingName));
                    OnPropertyChanged(nameof(PortDescription));
                    OnSerialPortChanged();
                    OnPropertyChanged(nameof(SerialPort));
                }
            }
        }

        public void OnSerialPortChanged() => Output?.RaiseReservedSerialPortsChanged();

        public int StepperFrequency
        {
            get => stepperFrequency;
            set
            {
                if (stepperFrequency != value)
                {
                    stepperFrequency = value;
                    OnPropertyChanged(nameof(StepperFrequency));
                }
            }
        }

        public int StepperAcceleration
        {
            get => stepperAcceleration;
            set
            {
                if (stepperAcceleration != value)
                {
                    stepperAcceleration = value;
                    OnPropertyChanged(nameof(StepperAcceleration));
                }
            }
        }

        private bool useRotationCompensation;

        /// <summary>
        /// When the key is missing from saved JSON, Populate assigns the declared default of false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool UseRotationCompensation
        {
            get => useRotationCompensation;
            set
            {
                if (useRotationCompensation != value)
                {
                    useRotationCompensation = value;
                    OnPropertyChanged(nameof(UseRotationCompensation));
                }
            }
        }

        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";
    }
}
