/*
 * Serial settings for the AMC open-hardware controller: seven outputs, an update interval, the
 * chosen port and data logging options. Unlike the shared Telvatra settings base, it derives
 * straight from the ordering base and accepts every port the picker lists. Each setter returns
 * early when the value is unchanged and only then raises change events.
 */
namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    using Newtonsoft.Json;
    using PropertyChanged;
    using Simhub.Plugins.Motion.Models;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Timers;
    using TaltaZa.Serial;

    public class TelvatraAMCOpenHardwareControllerOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings, IDebugLoggableSerialPortSettings
    {
        /// <summary>
        /// Defaults to 2 ms; the setter takes any value with no range check.
        /// </summary>
        private int _updateIntervalMs = 2;
        private string _serialPort;
        private bool _enableDataLogging;
        private string _currentLoggingFile;

        public TelvatraAMCOpenHardwareControllerOutputSettings()
            : base(false, 7)
        {
        }

        public int UpdateIntervalMs
        {
            get { return this._updateIntervalMs; }
            set
            {
                if (this._updateIntervalMs == value) return;
                this._updateIntervalMs = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("UpdateIntervalMs"));
            }
        }

        public bool FilterSerialPort(SerialPortDescription description)
        {
            // Unlike the shared Telvatra base, no port is filtered out here.
            return true;
        }

        public string SerialPort
        {
            get { return this._serialPort; }
            set
            {
                // The comparison is ordinal, so a name that differs only in case counts as a
                // change and fires every event below.
                if (string.Equals(this._serialPort, value, System.StringComparison.Ordinal)) return;
                this._serialPort = value;
                // LoggingName and PortDescription are computed from SerialPort, so they are
                // notified here as well; the output hears of the change before the SerialPort
                // event itself.
                this.OnPropertyChanged(new PropertyChangedEventArgs("LoggingName"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("PortDescription"));
                this.OnSerialPortChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs("SerialPort"));
            }
        }

        public void OnSerialPortChanged()
        {
            // The null-conditional call skips the notice while no output is attached.
            this.Output?.RaiseReservedSerialPortsChanged();
        }

        public bool EnableDataLogging
        {
            get { return _enableDataLogging; }
            set
            {
                if (this._enableDataLogging == value) return;
                this._enableDataLogging = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("EnableDataLogging"));
            }
        }

        /// <summary>
        /// JsonIgnore keeps this runtime file name out of saved settings.
        /// </summary>
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get { return this._currentLoggingFile; }
            set
            {
                if (string.Equals(this._currentLoggingFile, value, System.StringComparison.Ordinal)) return;
                this._currentLoggingFile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("CurrentLoggingFile"));
            }
        }

        [JsonIgnore]
        public string LoggingName => this.SerialPort;

        [JsonIgnore]
        public string PortDescription => this.SerialPort ?? "Unset";
    }
}
