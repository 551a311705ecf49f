/*
 * Settings for the generic serial output: the port name, serial framing, RTS and DTR lines, baud
 * rate, delay after opening, the protocol definition and data logging fields. Each setter returns
 * early when the value has not changed, so change notifications fire only on real changes. Fields
 * that exist only at run time or are derived (the current log file, the logging name, the port
 * description and the baud rate list) are marked JsonIgnore and are not saved.
 */
using System.ComponentModel;
using System.IO.Ports;
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using TaltaZa.Serial;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.SerialCommon;


namespace SimHub.Plugins.Motion.Outputs.GenericSerial
{
    public class GenericSerialOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings, ILoggableSerialPortSettings, ILoggableOutputSettings
    {
        private bool enableDataLogging;
        private string currentLoggingFile;
        private string serialPort;
        /// <summary>
        /// Defaults: RTS on, DTR off, SerialDataBits.Height, one stop bit, the parity enum's
        /// default value, 115200 baud and no delay after opening.
        /// </summary>
        private bool rtsEnable = true;
        private bool dtrEnable = false;
        private SerialDataBits dataBits = SerialDataBits.Height;
        private SerialStopBits serialStopBits = SerialStopBits.One;
        private SerialParity serialParity;
        private int baudRate = 115200;
        private int afterOpenDelay;

        /// <summary>
        /// Getter-only, so JSON cannot replace the instance; with Json.NET's default handling the
        /// existing object is filled instead.
        /// </summary>
        public GenericProtocolDefinition GenericProtocolDefinition { get; } = new GenericProtocolDefinition();

        /// <summary>
        /// Shares the list from SHSerialPortBase and is not saved.
        /// </summary>
        [JsonIgnore]
        public int[] StandardBaudRates { get; } = SHSerialPortBase.StandardBaudRates;

        public GenericSerialOutputSettings() : base(true, 10)
        {
        }

        public bool EnableDataLogging
        {
            get => enableDataLogging;
            set
            {
                if (enableDataLogging == value) return;
                enableDataLogging = value;
                OnPropertyChanged(nameof(EnableDataLogging));
            }
        }

        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => currentLoggingFile;
            set
            {
                // Ordinal comparison, so a file name that differs only in case counts as a change.
                if (string.Equals(currentLoggingFile, value, System.StringComparison.Ordinal)) return;
                currentLoggingFile = value;
                OnPropertyChanged(nameof(CurrentLoggingFile));
            }
        }

        /// <summary>
        /// Logs are named after the port, so this follows SerialPort and is notified from its
        /// setter.
        /// </summary>
        [JsonIgnore] public string LoggingName => SerialPort;

        public string SerialPort
        {
            get => serialPort;
            set
            {
                if (string.Equals(serialPort, value, System.StringComparison.Ordinal)) return;
                serialPort = value;
                // LoggingName and PortDescription both derive from SerialPort, so they are
                // notified before the owning output is told to refresh its reserved ports.
                OnPropertyChanged(nameof(LoggingName));
                OnPropertyChanged(nameof(PortDescription));

                OnSerialPortChanged();

                OnPropertyChanged(nameof(SerialPort));
            }
        }

        public void OnSerialPortChanged()
        {
            // Does nothing when no output is attached.
            Output?.RaiseReservedSerialPortsChanged();
        }

        /// <summary>
        /// Populate makes Json.NET set DefaultValue (true) when the saved JSON has no RtsEnable
        /// key, so such settings keep RTS on.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(true)]
        public bool RtsEnable
        {
            get => rtsEnable;
            set
            {
                if (rtsEnable == value) return;
                rtsEnable = value;
                OnPropertyChanged(nameof(RtsEnable));
            }
        }

        /// <summary>
        /// When the key is missing, DTR loads as false in the same way.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool DtrEnable
        {
            get => dtrEnable;
            set
            {
                if (dtrEnable == value) return;
                dtrEnable = value;
                OnPropertyChanged(nameof(DtrEnable));
            }
        }

        public SerialDataBits DataBits
        {
            get => dataBits;
            set
            {
                if (dataBits == value) return;
                dataBits = value;
                OnPropertyChanged(nameof(DataBits));
            }
        }

        public SerialStopBits SerialStopBits
        {
            get => serialStopBits;
            set
            {
                if (serialStopBits == value) return;
                serialStopBits = value;
                OnPropertyChanged(nameof(SerialStopBits));
            }
        }

        public SerialParity SerialParity
        {
            get => serialParity;
            set
            {
                if (serialParity == value) return;
                serialParity = value;
                OnPropertyChanged(nameof(SerialParity));
            }
        }

        public int BaudRate
        {
            get => baudRate;
            set
            {
                if (baudRate == value) return;
                baudRate = value;
                OnPropertyChanged(nameof(BaudRate));
            }
        }

        public int AfterOpenDelay
        {
            get => afterOpenDelay;
            set
            {
                if (afterOpenDelay == value) return;
                afterOpenDelay = value;
                OnPropertyChanged(nameof(AfterOpenDelay));
            }
        }

        /// <summary>
        /// Accepts every port, so no port is hidden from the selection.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description) => true;

        /// <summary>
        /// Shows "Unset" while no port is chosen.
        /// </summary>
        [JsonIgnore] public string PortDescription => SerialPort ?? "Unset";
    }
}
