/*
 * Holds the saved settings of the four-actuator output: port name, data logging flag, velocity
 * mode and sync mode, plus port-derived values that are not serialized. Each setter returns early
 * when the value is unchanged and otherwise raises a change notification. Changing SerialPort also
 * notifies its two derived properties and asks the owning output to refresh its reserved ports.
 */
using System;
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using TaltaZa;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.DMover
{
    public class DMoverControllerOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings, IPortInformation, IActuatorOrderingSettings, IDebugLoggableSerialPortSettings
    {
        public DMoverControllerOutputSettings()
            : base(false, 4)
        {
        }

        /// <summary>
        /// Returns true for every description, so no port is filtered out.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description)
        {
            return true;
        }

        private bool enableDataLogging;
        public bool EnableDataLogging
        {
            get => enableDataLogging;
            set
            {
                if (enableDataLogging == value)
                    return;

                enableDataLogging = value;
                OnPropertyChanged();
            }
        }

        private string currentLoggingFile;
        /// <summary>
        /// Runtime only: excluded from JSON, so it is never saved or restored.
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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors SerialPort, which is why the SerialPort setter raises this property's change
        /// notification.
        /// </summary>
        [JsonIgnore]
        public string LoggingName => SerialPort;

        private string serialPort;
        public string SerialPort
        {
            get => serialPort;
            set
            {
                // Ordinal comparison, so port names that differ only in case count as a change.
                if (string.Equals(serialPort, value, StringComparison.Ordinal))
                    return;

                serialPort = value;
                // The derived properties and the output's reserved-port refresh are notified
                // before SerialPort itself.
                OnPropertyChanged(nameof(LoggingName));
                OnPropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                OnPropertyChanged();
            }
        }

        public void OnSerialPortChanged()
        {
            // Does nothing while no output is attached.
            Output?.RaiseReservedSerialPortsChanged();
        }

        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";
        

        /// <summary>
        /// Starts at the enum's default value; only Smooth changes how the output computes the
        /// speed field.
        /// </summary>
        private DMoverVelocityMode dMoverVelocityMode;
        public DMoverVelocityMode DMoverVelocityMode
        {
            get => dMoverVelocityMode;
            set
            {
                if (dMoverVelocityMode == value)
                    return;

                dMoverVelocityMode = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Defaults to true, so new settings send the sync packet after each update.
        /// </summary>
        private bool syncMode = true;
        public bool SyncMode
        {
            get => syncMode;
            set
            {
                if (syncMode == value)
                    return;

                syncMode = value;
                OnPropertyChanged();
            }
        }
    }
}
