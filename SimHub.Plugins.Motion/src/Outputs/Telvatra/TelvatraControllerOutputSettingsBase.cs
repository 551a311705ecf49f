/*
 * Settings shared by serial Telvatra controllers: the port, logging, power and standby switches,
 * park and unpark timings, and two spike filter groups. Subclasses only pick the output count
 * handed to the ordering base. Every setter compares with the stored value first and raises
 * PropertyChanged only on a real change. SerialPort is the hub: LoggingName and PortDescription
 * derive from it, and changing it also tells the attached output that reserved ports changed.
 * Members marked JsonIgnore are runtime or derived values and are not serialized.
 */
namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    using Newtonsoft.Json;
    using PropertyChanged;
    using Simhub.Plugins.Motion.Models;
    using System.ComponentModel;
    using TaltaZa.Serial;

    /// <summary>
    /// Shared settings for serial Telvatra controllers. DoNotNotify stops Fody weaving here, so each
    /// setter raises its own event, and only when the value really changes.
    /// </summary>
    [DoNotNotify]
    public class TelvatraControllerOutputSettingsBase : ActuatorOrderingSettingsBase, ISerialPortSettings, IDebugLoggableSerialPortSettings
    {
        private bool _enableDataLogging;
        private string _currentLoggingFile;
        private string _serialPort;
        private bool _checkActuatorsPowerAtStartup;
        private bool _disableStandby;
        private bool _disableMotorPowerOnIdle;

        /// <summary>
        /// Two separate groups, each created once; the properties are get-only, so the instances
        /// are never replaced, only their values edited.
        /// </summary>
        public SpikeSettings SpikeFilterModeMain { get; } = new SpikeSettings();
        public SpikeSettings SpikeFilterModeTL { get; } = new SpikeSettings();

        /// <summary>
        /// Defaults are 4000 ms park, software park on, 500 ms calibration delay and 5000 ms
        /// hardware unpark delay; no setter checks ranges.
        /// </summary>
        private int _ParkDurationMS = 4000;
        private bool _UseSoftwarePark = true;
        private int _SoftwareUnparkCalibrationDelayMs = 500;
        private int _HardwareUnParkDelayMs = 5000;

        /// <summary>
        /// The count comes from subclasses, 4 or 7 in the settings above.
        /// </summary>
        public TelvatraControllerOutputSettingsBase(int outputCount)
            : base(false, outputCount)
        {
        }

        /// <summary>
        /// Only ports whose iVID equals 0x403 are offered; any other value hides the port from the
        /// list.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description)
        {
            return description.iVID == 0x403;
        }

        /// <summary>
        /// Persisted, unlike the logging file name and logging name.
        /// </summary>
        public bool EnableDataLogging
        {
            get { return this._enableDataLogging; }
            set
            {
                if (this._enableDataLogging == value) return;
                this._enableDataLogging = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("EnableDataLogging"));
            }
        }

        /// <summary>
        /// No backing field; the SerialPort setter raises its change event.
        /// </summary>
        [JsonIgnore]
        public string LoggingName => this.SerialPort;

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

        /// <summary>
        /// Order matters: the derived names are notified first, then the output, then SerialPort
        /// itself.
        /// </summary>
        public string SerialPort
        {
            get { return this._serialPort; }
            set
            {
                if (string.Equals(this._serialPort, value, System.StringComparison.Ordinal)) return;
                this._serialPort = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("LoggingName"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("PortDescription"));
                this.OnSerialPortChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs("SerialPort"));
            }
        }

        /// <summary>
        /// Public so it can be called from outside the setter; it does nothing when Output is null.
        /// </summary>
        public void OnSerialPortChanged()
        {
            this.Output?.RaiseReservedSerialPortsChanged();
        }

        /// <summary>
        /// Reads "Unset" while no port is chosen.
        /// </summary>
        [JsonIgnore]
        public string PortDescription => this.SerialPort ?? "Unset";


        /// <summary>
        /// The three switches below start false.
        /// </summary>
        public bool CheckActuatorsPowerAtStartup
        {
            get { return this._checkActuatorsPowerAtStartup; }
            set
            {
                if (_checkActuatorsPowerAtStartup == value) return;
                this._checkActuatorsPowerAtStartup = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("CheckActuatorsPowerAtStartup"));
            }
        }

        public bool DisableStandby
        {
            get { return _disableStandby; }
            set
            {
                if (_disableStandby == value) return;
                this._disableStandby = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("DisableStandby"));
            }
        }

        public bool DisableMotorPowerOnIdle
        {
            get { return this._disableMotorPowerOnIdle; }
            set
            {
                if (this._disableMotorPowerOnIdle == value) return;
                this._disableMotorPowerOnIdle = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("DisableMotorPowerOnIdle"));
            }
        }


        public int ParkDurationMS
        {
            get { return this._ParkDurationMS; }
            set
            {
                if (this._ParkDurationMS == value) return;
                this._ParkDurationMS = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("ParkDurationMS"));
            }
        }

        /// <summary>
        /// Starts true.
        /// </summary>
        public bool UseSoftwarePark
        {
            get { return this._UseSoftwarePark; }
            set
            {
                if (this._UseSoftwarePark == value) return;
                this._UseSoftwarePark = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("UseSoftwarePark"));
            }
        }

        public int SoftwareUnparkCalibrationDelayMs
        {
            get { return this._SoftwareUnparkCalibrationDelayMs; }
            set
            {
                if (this._SoftwareUnparkCalibrationDelayMs == value) return;
                this._SoftwareUnparkCalibrationDelayMs = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("SoftwareUnparkCalibrationDelayMs"));
            }
        }

        public int HardwareUnParkDelayMs
        {
            get { return this._HardwareUnParkDelayMs; }
            set
            {
                if (this._HardwareUnParkDelayMs == value) return;
                this._HardwareUnParkDelayMs = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("HardwareUnParkDelayMs"));
            }
        }
    }

    /// <summary>
    /// Filter values with their own change events, so the UI can bind to each group.
    /// </summary>
    public class SpikeSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults are a 150 reference size, a 50 mm spike distance and the filter disabled.
        /// </summary>
        private double _ActuatorReferenceSize = 150d;
        private double _SpikeDistanceMm = 50d;
        private AMCSpikeFilterMode _AMCSpikeFilterMode = AMCSpikeFilterMode.Disabled;

        public double ActuatorReferenceSize
        {
            get { return this._ActuatorReferenceSize; }
            set
            {
                // Exact double compare: any difference, even 150 to 150.0001, fires the event.
                if (this._ActuatorReferenceSize == value) return;
                this._ActuatorReferenceSize = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("ActuatorReferenceSize"));
            }
        }
        public double SpikeDistanceMm
        {
            get { return this._SpikeDistanceMm; }
            set
            {
                if (this._SpikeDistanceMm == value) return;
                this._SpikeDistanceMm = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("SpikeDistanceMm"));
            }
        }

        public AMCSpikeFilterMode AMCSpikeFilterMode
        {
            get { return this._AMCSpikeFilterMode; }
            set
            {
                if (this._AMCSpikeFilterMode == value) return;
                this._AMCSpikeFilterMode = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("AMCSpikeFilterMode"));
            }
        }

        /// <summary>
        /// Keeps subscribed handlers out of binary serialization.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a null call.
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
