/*
 * Holds the persisted options for the belt tensioner output: serial port, stepper running speed
 * and acceleration, rotation compensation and logging switch. Each setter returns early when the
 * value is unchanged and otherwise raises change notification, so bindings refresh only on real
 * changes. The logging file, logging name and port description are left out of JSON. The last two
 * are derived from SerialPort, so changing the port also raises their notifications and tells the
 * owning output that reserved ports changed.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using Simhub.Plugins.Motion.Models;
using System;
using System.ComponentModel;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.DIYSimHubBeltTensioner
{
    public class DIYSimHubBeltTensionerOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings
    {
        private bool enableDataLogging = false;
        private string currentLoggingFile;
        private string serialPort;
        /// <summary>
        /// The output sends these at start-up: running speed as 16 bits per axis, acceleration as
        /// 32 bits per axis.
        /// </summary>
        private int stepperFrequency = 24000;
        private int stepperAcceleration = 60_000;
        private bool useRotationCompensation = false;

        public DIYSimHubBeltTensionerOutputSettings()
            : base(false, 2)
        {
        }

        public bool EnableDataLogging
        {
            get => enableDataLogging;
            set
            {
                if (enableDataLogging == value)
                    return;
                enableDataLogging = value;
                OnPropertyChanged(value ? PropertyNotifier.EnableDataLogging : PropertyNotifier.EnableDataLogging);
            }
        }

        /// <summary>
        /// Runtime-only; this value is not saved with the settings.
        /// </summary>
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => currentLoggingFile;
            set
            {
                if (string.Equals(currentLoggingFile, value, StringComparison.Ordinal))
                    return;
                currentLoggingFile = value;
                OnPropertyChanged(PropertyNotifier.CurrentLoggingFile);
            }
        }

        [JsonIgnore]
        public string LoggingName => SerialPort;

        /// <summary>
        /// Accepts every port offered in the serial port list.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description)
        {
            return true;
        }

        public string SerialPort
        {
            get => serialPort;
            set
            {
                if (string.Equals(serialPort, value, StringComparison.Ordinal))
                    return;
                serialPort = value;
                // LoggingName and PortDescription both read SerialPort, so they need their own
                // notifications here. The owning output is told before SerialPort's own change is
                // raised.
                OnPropertyChanged(PropertyNotifier.LoggingName);
                OnPropertyChanged(PropertyNotifier.PortDescription);
                OnSerialPortChanged();
                OnPropertyChanged(PropertyNotifier.SerialPort);
            }
        }

        public void OnSerialPortChanged()
        {
            // Does nothing while no output is attached.
            Output?.RaiseReservedSerialPortsChanged();
        }

        public int StepperFrequency
        {
            get => stepperFrequency;
            set
            {
                if (stepperFrequency == value)
                    return;
                stepperFrequency = value;
                OnPropertyChanged(PropertyNotifier.StepperFrequency);
            }
        }

        public int StepperAcceleration
        {
            get => stepperAcceleration;
            set
            {
                if (stepperAcceleration == value)
                    return;
                stepperAcceleration = value;
                OnPropertyChanged(PropertyNotifier.StepperAcceleration);
            }
        }

        /// <summary>
        /// Populate together with DefaultValue false means settings saved without this key load
        /// with compensation off.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool UseRotationCompensation
        {
            get => useRotationCompensation;
            set
            {
                if (useRotationCompensation == value)
                    return;
                useRotationCompensation = value;
                OnPropertyChanged(PropertyNotifier.UseRotationCompensation);
            }
        }

        /// <summary>
        /// Shows "Unset" until a port is chosen.
        /// </summary>
        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";
    }
}
