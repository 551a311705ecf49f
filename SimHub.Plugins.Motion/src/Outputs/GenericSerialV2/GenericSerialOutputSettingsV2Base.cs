/*
 * Holds the settings of a generic serial output: the selected port name, a data-logging flag, the
 * current log file and an editable actuator ordering with room for 10 actuators. Each setter
 * returns early when the value is unchanged and otherwise raises change notifications, including
 * those of properties derived from it. Members marked JsonIgnore are runtime or derived values, so
 * only values such as SerialPort and EnableDataLogging are persisted by Newtonsoft.Json.
 */
using System.Collections.Generic;
using System.IO.Ports;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.UI;
using Simhub.Plugins.Motion.Models;
using TaltaZa.Extensions;
using TaltaZa.Serial;


namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2
{
    public class GenericSerialOutputSettingsV2Base : ActuatorOrderingSettingsBase, ISerialPortSettings
    {
        bool enableDataLogging;
        private string currentLoggingFile;
        private string serialPort;

        public GenericSerialOutputSettingsV2Base() : base(true, 10)
        {
            var serialPortDefault = new SerialPort();
            // The ordering starts with an empty role list; output classes fill in roles in their
            // own LoadDefaultSettings.
            this.ActuatorOrderingSettings = new ActuatorOrdering.ActuatorOrderingSettingsEditable(10, new List<ActuatorOrdering.ActuatorRole> { }, this, true);
            this.ActuatorOrderingSettings.OrderingChanged += this.ActuatorOrderingSettings_OrderingChanged;
        }

        /// <summary>
        /// The `as` cast yields null if ActuatorOrderingSettings is ever replaced with a
        /// non-editable instance.
        /// </summary>
        [JsonIgnore]
        public ActuatorOrderingSettingsEditable ActuatorOrderingSettingsEditable => this.ActuatorOrderingSettings as ActuatorOrderingSettingsEditable;

        /// <summary>
        /// This is empty: outputs such as the DynamicX and GM5 classes call it first and then set
        /// up their own actuator layout.
        /// </summary>
        public override void LoadDefaultSettings()
        {
        }

        public bool EnableDataLogging
        {
            get => this.enableDataLogging;

            set
            {
                if (this.enableDataLogging == value)
                {
                    return;
                }

                this.enableDataLogging = value;
                this.FireSettingsChanged(PropertyChangedArgs.EnableDataLogging);
            }
        }

        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => this.currentLoggingFile;

            set
            {
                // The comparison is ordinal and treats two nulls as equal, so setting null again
                // fires nothing.
                if (string.Equals(this.currentLoggingFile, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.currentLoggingFile = value;
                this.FireSettingsChanged(PropertyChangedArgs.CurrentLoggingFile);
            }
        }

        [JsonIgnore]
        public string LoggingName => this.SerialPort;
        public string SerialPort
        {
            get => this.serialPort;

            set
            {
                if (string.Equals(this.serialPort, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.serialPort = value;

                // Notifications go out for the derived names first, then the output is told the
                // reserved ports changed, then SerialPort itself.
                this.FireSettingsChanged(PropertyChangedArgs.LoggingName);
                this.FireSettingsChanged(PropertyChangedArgs.PortDescription);

                this.OnSerialPortChanged();
                this.FireSettingsChanged(PropertyChangedArgs.SerialPort);
            }
        }

        public void OnSerialPortChanged()
        {
            // The null-conditional call makes this a no-op while no output is attached.
            this.Output?.RaiseReservedSerialPortsChanged();
        }

        public bool FilterSerialPort(SerialPortDescription description)
        {
            // Every port is accepted; no description is filtered out.
            return true;
        }

        [JsonIgnore]
        public string PortDescription => this.SerialPort ?? "Unset";
    }
}
