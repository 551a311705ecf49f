/*
 * Holds the persisted settings of the generic serial motion output: port parameters (port name,
 * baud rate, data bits, stop bits, parity, RTS/DTR), a post-open delay, a data logging switch and
 * a protocol definition that carries the command lists sent to the device. Each setter returns
 * early when the value is unchanged and otherwise raises a property change notification, so bound
 * UI and listeners only react to real changes. Changes to the protocol definition and to the port
 * name are pushed to the owning output through `Output`, which may be null until an output is
 * attached. Properties marked `JsonIgnore` are runtime or derived values that Json.NET does not
 * save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.SerialCommon;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2
{
    public class GenericSerialOutputSettingsV2 : ActuatorOrderingSettingsBase, ISerialPortSettings, ILoggableSerialPortSettings
    {
        /// <summary>
        /// Shared list of selectable baud rates taken from `SHSerialPortBase`; it is excluded from
        /// JSON so it is always read from that source and never from a saved file.
        /// </summary>
        [JsonIgnore]
        public int[] StandardBaudRates { get; } = SHSerialPortBase.StandardBaudRates;

        /// <summary>
        /// Created once and never replaced, so the event handler hooked in the constructor stays
        /// attached for the object's lifetime.
        /// </summary>
        public GenericProtocolDefinitionV2 GenericProtocolDefinition { get; } = new GenericProtocolDefinitionV2(true);

        /// <summary>
        /// Builds an editable actuator ordering with 10 slots and an empty role list, then
        /// subscribes to ordering and protocol changes so later edits reach the running output.
        /// </summary>
        public GenericSerialOutputSettingsV2() : base(true, 10)
        {
            new SerialPort();
            ActuatorOrderingSettings = new ActuatorOrderingSettingsEditable(10, new List<ActuatorRole>(), this, true);
            ActuatorOrderingSettings.OrderingChanged += ActuatorOrderingSettings_OrderingChanged;
            // Any edit to the protocol definition calls `ApplySettings` on the attached output;
            // the null-conditional makes this a no-op before an output owns these settings.
            GenericProtocolDefinition.OnDefinitionChanged += GenericProtocolDefinition_OnDefinitionChanged;

        }

        private void GenericProtocolDefinition_OnDefinitionChanged(object sender, EventArgs e)
        {
            Output?.ApplySettings(); // On settings changed, reapply settings
        }

        /// <summary>
        /// Returns null if `ActuatorOrderingSettings` holds an instance that is not
        /// `ActuatorOrderingSettingsEditable`, because of the `as` cast.
        /// </summary>
        [JsonIgnore]
        public ActuatorOrderingSettingsEditable ActuatorOrderingSettingsEditable => ActuatorOrderingSettings as ActuatorOrderingSettingsEditable;
        /// <summary>
        /// Passes the start, update and stop command collections, in that order, to `AddCommand`;
        /// the idle and connect/disconnect lists are left as they are.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            GenericProtocolDefinition.AddCommand(GenericProtocolDefinition.StartCommands);
            GenericProtocolDefinition.AddCommand(GenericProtocolDefinition.UpdateCommands);
            GenericProtocolDefinition.AddCommand(GenericProtocolDefinition.StopCommands);
            
        }


        private bool _enableDataLogging;

        public bool EnableDataLogging
        {
            get => _enableDataLogging;
            set
            {
                if (_enableDataLogging == value)
                    return;

                _enableDataLogging = value;
                this.RaisePropertyChanged(nameof(EnableDataLogging));
            }
        }

        /// <summary>
        /// Name of the log file in use at runtime; it is not serialized, so it starts null after
        /// loading.
        /// </summary>
        private string _currentLoggingFile;
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => _currentLoggingFile;
            set
            {
                if (string.Equals(_currentLoggingFile, value, StringComparison.Ordinal))
                    return;

                _currentLoggingFile = value;
                this.RaisePropertyChanged(nameof(CurrentLoggingFile));
            }
        }

        /// <summary>
        /// Mirrors the port name, so the `SerialPort` setter also raises a change for this
        /// property.
        /// </summary>
        [JsonIgnore]
        public string LoggingName => SerialPort;

        private bool _RtsEnable = true;



        /// <summary>
        /// With `Populate` and a default of true, a saved file that has no `RtsEnable` entry loads
        /// as true, which matches the field initializer.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(true)]    
        public bool RtsEnable
        {
            get => _RtsEnable;
            set
            {
                if (_RtsEnable == value)
                    return;

                _RtsEnable = value;
                this.RaisePropertyChanged(nameof(RtsEnable));
            }
        }

        private bool _DtrEnable;
        /// <summary>
        /// A missing `DtrEnable` entry in saved JSON loads as false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool DtrEnable
        {
            get => _DtrEnable;
            set
            {
                if (_DtrEnable == value)
                    return;

                _DtrEnable = value;
                this.RaisePropertyChanged(nameof(DtrEnable));
            }
        }

        private bool _LockSettings;
        public bool LockSettings
        {
            get => _LockSettings;
            set
            {
                if (_LockSettings == value)
                    return;

                _LockSettings = value;
                this.RaisePropertyChanged(nameof(LockSettings));
            }
        }
         
        private string _SerialPort;
        public string SerialPort
        {
            get => _SerialPort;
            set
            {
                // Ordinal comparison, so port names that differ only in letter case count as a
                // change.
                if (string.Equals(_SerialPort, value, StringComparison.Ordinal))
                    return;

                _SerialPort = value;
                // `LoggingName` and `PortDescription` are derived from the port name, so they are
                // notified as well; `SerialPort` itself is notified last, after the output has
                // been told.
                this.RaisePropertyChanged(nameof(LoggingName));
                this.RaisePropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                this.RaisePropertyChanged(nameof(SerialPort));
            }
        }
        /// <summary>
        /// Tells the attached output that the set of reserved serial ports may have changed; this
        /// does nothing while `Output` is null.
        /// </summary>
        public void OnSerialPortChanged()
        {
            Output?.RaiseReservedSerialPortsChanged();
        }
        private SerialDataBits _dataBits = SerialDataBits.Height;
        public SerialDataBits DataBits
        {
            get => _dataBits;
            set
            {
                if (_dataBits == value)
                    return;

                _dataBits = value;
                this.RaisePropertyChanged(nameof(DataBits));
            }
        }

        private SerialStopBits _serialStopBits = SerialStopBits.One;
        public SerialStopBits SerialStopBits
        {
            get => _serialStopBits;
            set
            {
                if (_serialStopBits == value)
                    return;

                _serialStopBits = value;
                this.RaisePropertyChanged(nameof(SerialStopBits));
            }
        }

        private SerialParity _serialParity;
        public SerialParity SerialParity
        {
            get => _serialParity;
            set
            {
                if (_serialParity == value)
                    return;

                _serialParity = value;
                this.RaisePropertyChanged(nameof(SerialParity));
            }
        }
        /// <summary>
        /// Defaults to 115200; the value is copied onto the port in the output's
        /// `BeforeSerialOpen`.
        /// </summary>
        private int _baudRate = 115200;

        public int BaudRate
        {
            get => _baudRate;
            set
            {
                if (_baudRate == value)
                    return;

                _baudRate = value;
                this.RaisePropertyChanged(nameof(BaudRate));
            }
        }
        /// <summary>
        /// Milliseconds the output thread sleeps right after the port opens; 0 means no deliberate
        /// wait.
        /// </summary>
        private int _afterOpenDelay;
        public int AfterOpenDelay
        {
            get => _afterOpenDelay;
            set
            {
                if (_afterOpenDelay == value)
                    return;

                _afterOpenDelay = value;
                this.RaisePropertyChanged(nameof(AfterOpenDelay));
            }
        }

        /// <summary>
        /// Accepts every port description, so no port is hidden from the selection list.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description)
        {
            return true;
        }

        /// <summary>
        /// Shows "Unset" when no port name has been chosen.
        /// </summary>
        [JsonIgnore]
        public string PortDescription => (SerialPort ?? "Unset");

    }
}
