/*
 * Holds the serial port name, a data-logging flag and the current logging file, on top of
 * actuator-ordering settings that use an editable ordering of up to 10 actuators. Each setter
 * returns early when the value is unchanged and raises change notifications only on a real change.
 * Changing the port also notifies the derived LoggingName and PortDescription and tells the owning
 * output that the set of reserved ports has changed. Of the properties declared here, only
 * EnableDataLogging and SerialPort are left to JSON serialization.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.DataDefinition;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.HAAR1;
using Simhub.Plugins.Motion.Models;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO.Ports;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2
{
    public class GenericSerialOutputSettingsV2Base : ActuatorOrderingSettingsBase, ISerialPortSettings
    {
        private bool enableDataLogging;

        /// <summary>
        /// The `as` cast yields null if ActuatorOrderingSettings has been replaced by an instance
        /// that is not editable.
        /// </summary>
        [JsonIgnore]
        public ActuatorOrderingSettingsEditable ActuatorOrderingSettingsEditable => this.ActuatorOrderingSettings as ActuatorOrderingSettingsEditable;

        private string currentLoggingFile;

        public GenericSerialOutputSettingsV2Base() : base(true, 10)
        {
            var serialPort = new SerialPort();
            // The capacity of 10 matches the value passed to the base constructor. Outputs such as
            // the GM5 one lower it later through MaxActuatorsEx.
            ActuatorOrderingSettings = new ActuatorOrderingSettingsEditable(10, new List<ActuatorRole>(), this, true);
            ActuatorOrderingSettings.OrderingChanged += ActuatorOrderingSettings_OrderingChanged;
        }

        /// <summary>
        /// Left empty, so derived outputs set their own defaults after calling it.
        /// </summary>
        public override void LoadDefaultSettings()
        {
        }

        public bool EnableDataLogging
        {
            get { return enableDataLogging; }
            set
            {
                if (enableDataLogging == value)
                {
                    return;
                }

                enableDataLogging = value;
                RaisePropertyChanged();
            }
        }

        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get { return currentLoggingFile; }
            set
            {
                // The comparison is ordinal, so port names that differ only in case count as a
                // change.
                if (string.Equals(currentLoggingFile, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentLoggingFile = value;
                RaisePropertyChanged();
            }
        }

        [JsonIgnore]
        public string LoggingName => SerialPort;

        private string serialPort;
        public string SerialPort
        {
            get { return serialPort; }
            set
            {
                if (string.Equals(serialPort, value, StringComparison.Ordinal))
                {
                    return;
                }

                serialPort = value;
                // Dependent properties and the output are notified before SerialPort's own change
                // event is raised.
                RaisePropertyChanged(nameof(LoggingName));
                RaisePropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                RaisePropertyChanged();
            }
        }

        public void OnSerialPortChanged()
        {
            // When the settings are not attached to an output, the null-conditional call skips the
            // notification.
            Output?.RaiseReservedSerialPortsChanged();
        }

        public bool FilterSerialPort(SerialPortDescription description)
        {
            // Accepts every port description, so no port is hidden from selection.
            return true;
        }

        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";
    }
}
