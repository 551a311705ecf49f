/*
 * Holds the settings for the four-actuator serial output on top of the actuator ordering base:
 * port name, data logging flag, velocity mode and sync mode. Each setter returns early when the
 * value is unchanged, comparing strings ordinally, and otherwise stores the value and raises a
 * property-changed notification. Changing the port also refreshes the properties derived from it
 * and tells the owning output that reserved ports changed.
 */
using System;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using TaltaZa.Serial;
using Simhub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Outputs.DMover
{
    public class DMoverControllerOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings, IPortInformation, IDebugLoggableSerialPortSettings
    {
        private bool enableDataLogging;
        private string currentLoggingFile;
        private string serialPort;
        /// <summary>
        /// New settings default to TrueVelocity speed and to sending sync packets.
        /// </summary>
        private DMoverVelocityMode dMoverVelocityMode = DMoverVelocityMode.TrueVelocity;
        private bool syncMode = true;

        public DMoverControllerOutputSettings() : base(false, 4) { }

        /// <summary>
        /// Every port is accepted, so the port list is not narrowed for this device.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description)
        {
            //RN it cannot be detected by any metric
            return true;
        }
        
        public bool EnableDataLogging
        {
            get => enableDataLogging;
            set
            {
                if (enableDataLogging == value) return;
                enableDataLogging = value;
                RaisePropertyChanged(() => EnableDataLogging);
            }
        }

        /// <summary>
        /// Excluded from JSON, so the current logging file is not saved with the settings.
        /// </summary>
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => currentLoggingFile;
            set
            {
                if (string.Equals(currentLoggingFile, value, StringComparison.Ordinal)) return;
                currentLoggingFile = value;
                RaisePropertyChanged(() => CurrentLoggingFile);
            }
        }

        /// <summary>
        /// Derived from SerialPort, which is why the SerialPort setter raises its change
        /// notification.
        /// </summary>
        [JsonIgnore]
        public string LoggingName => SerialPort;

        public string SerialPort
        {
            get => serialPort;
            set
            {
                // LoggingName and PortDescription are notified first because both are computed
                // from the port name; OnSerialPortChanged then informs the output, and SerialPort
                // itself is notified last.
                if (string.Equals(serialPort, value, StringComparison.Ordinal)) return;

                serialPort = value;
                RaisePropertyChanged(() => LoggingName);
                RaisePropertyChanged(() => PortDescription);
                OnSerialPortChanged();
                RaisePropertyChanged(() => SerialPort);

            }
        }

        public void OnSerialPortChanged() {
            Output?.RaiseReservedSerialPortsChanged();
        }

        /// <summary>
        /// Shows "Unset" while the port name is null.
        /// </summary>
        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";

        public DMoverVelocityMode DMoverVelocityMode
        {
            get => dMoverVelocityMode;
            set
            {
                if (dMoverVelocityMode == value) return;
                dMoverVelocityMode = value;
                RaisePropertyChanged(() => DMoverVelocityMode);
            }
        }

        public bool SyncMode
        {
            get => syncMode;
            set
            {
                if (syncMode == value) return;
                syncMode = value;
                RaisePropertyChanged(() => SyncMode);
            }
        }
    }
}
