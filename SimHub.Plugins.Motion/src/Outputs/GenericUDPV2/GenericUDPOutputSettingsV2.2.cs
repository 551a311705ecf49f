/*
 * Holds the persisted settings for the UDP motion output: target address and port, an optional
 * ping check, data logging flags and the generic protocol definition whose commands the output
 * sends. Each setter returns early when the value is unchanged and otherwise raises
 * PropertyChanged. When the address or port changes, it also raises PropertyChanged for the
 * derived PortDescription and LoggingName. A change to the protocol definition pushes the settings
 * back to the attached output through ApplySettings.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.Generic;
using System.Net;
using Simhub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Outputs.GenericUDPV2
{
    public class GenericUDPOutputSettingsV2 : ActuatorOrderingSettingsBase, IActuatorOrderingSettings, IPortInformation, ILoggableOutputSettings
    {
        /// <summary>
        /// The definition is created non-expanded and is get-only, so its change event is hooked
        /// once in the constructor and never needs rewiring.
        /// </summary>
        public global::SimHub.Plugins.Motion.Outputs.GenericCommon.GenericProtocolDefinitionV2 GenericProtocolDefinition { get; } = new GenericProtocolDefinitionV2(expanded: false);

        private bool lockSettings;


        public GenericUDPOutputSettingsV2()
            : base(true, 10)
        {
            var serialPort = new System.IO.Ports.SerialPort();

            // The ordering starts with an empty role list, so no actuator role is preset for a
            // generic UDP target.
            ActuatorOrderingSettings = new ActuatorOrderingSettingsEditable(10, new List<ActuatorOrdering.ActuatorRole>(), this, true);
            this.ActuatorOrderingSettings.OrderingChanged += this.ActuatorOrderingSettings_OrderingChanged;
            this.GenericProtocolDefinition.OnDefinitionChanged += GenericProtocolDefinition_OnDefinitionChanged;
        }

        private void GenericProtocolDefinition_OnDefinitionChanged(object sender, EventArgs e)
        {
            // Output may not be attached yet when the definition changes, hence the
            // null-conditional call.
            this.Output?.ApplySettings();
        }

        [JsonIgnore]
        public ActuatorOrderingSettingsEditable ActuatorOrderingSettingsEditable => this.ActuatorOrderingSettings as ActuatorOrderingSettingsEditable;

        public bool LockSettings
        {
            get { return lockSettings; }
            set
            {
                if (lockSettings == value)
                    return;

                lockSettings = value;

                this.OnPropertyChanged(nameof(LockSettings));
            }
        }

        private IPAddress targetIPAddress = IPAddress.Parse("127.0.0.1");
        [JsonConverter(typeof(global::SimHub.Plugins.IPAddressConverter))]
        public IPAddress TargetIPAddress
        {
            get { return this.targetIPAddress; }
            set
            {
                // object.Equals also handles a null current or new address without throwing.
                if (object.Equals(targetIPAddress, value))
                    return;

                this.targetIPAddress = value;

                this.OnPropertyChanged(nameof(PortDescription));
                this.OnPropertyChanged(nameof(LoggingName));
                this.OnPropertyChanged(nameof(TargetIPAddress));
            }
        }

        private int targetPort = 11000;
        public int TargetPort
        {
            get { return this.targetPort; }
            set
            {
                if (targetPort == value)
                    return;

                this.targetPort = value;

                this.OnPropertyChanged(nameof(PortDescription));
                this.OnPropertyChanged(nameof(LoggingName));
                this.OnPropertyChanged(nameof(TargetPort));
            }
        }

        private bool checkTargetUsingPing;
        public bool CheckTargetUsingPing
        {
            get { return this.checkTargetUsingPing; }
            set
            {
                if (checkTargetUsingPing == value)
                    return;

                this.checkTargetUsingPing = value;

                this.OnPropertyChanged(nameof(CheckTargetUsingPing));
            }
        }

        /// <summary>
        /// Derived from address and port and not serialized; the setters of both raise its change
        /// notification.
        /// </summary>
        [JsonIgnore]
        public string PortDescription => $"{this.TargetIPAddress}:{this.TargetPort}";

        private bool enableDataLogging;
        public bool EnableDataLogging
        {
            get { return enableDataLogging; }
            set
            {
                if (enableDataLogging == value)
                    return;

                enableDataLogging = value;

                this.OnPropertyChanged(nameof(EnableDataLogging));
            }
        }

        private string currentLoggingFile;

        /// <summary>
        /// Runtime-only path of the log file being written. The UDP output resets it to null on
        /// each start and sets it when the logging client raises LogWriteStarted. The ordinal
        /// comparison means a change in letter case counts as a change.
        /// </summary>
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get { return currentLoggingFile; }
            set
            {
                if (string.Equals(currentLoggingFile, value, StringComparison.Ordinal)) return;
                currentLoggingFile = value;
                this.OnPropertyChanged("CurrentLoggingFile");
            }
        }

        /// <summary>
        /// Same text as PortDescription; the output replaces ':' with '_' in that value to name its
        /// log.
        /// </summary>
        [JsonIgnore]
        public string LoggingName => PortDescription;
    }
}
