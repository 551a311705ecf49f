/*
 * Holds the settings shared by Telvatra controller outputs: serial port selection, data logging, a
 * startup power check, standby and idle power options, parking timings, and two spike-filter
 * setting groups. Subclasses pass in the output count, four or seven in this code, and it is
 * forwarded to ActuatorOrderingSettingsBase. Every setter compares against the stored value and
 * raises PropertyChanged only on a change. The serial port setter also notifies the derived
 * LoggingName and PortDescription and asks the owning output, if one is set, to raise its
 * reserved-ports change.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using Simhub.Plugins.Motion.Cloud.OhRadioCloud.MessageModels.Serial;
using Simhub.Plugins.Motion.Models;
using System;
using TaltaZa;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    public class TelvatraControllerOutputSettingsBase : ActuatorOrderingSettingsBase, ISerialPortSettings, IDebugLoggableSerialPortSettings
    {
        /// <summary>
        /// Both groups are get-only and created with the settings object, so each settings instance
        /// keeps the same SpikeSettings objects and this class never replaces them under UI bound
        /// to them.
        /// </summary>
        public SpikeSettings SpikeFilterModeMain { get; } = new SpikeSettings();

        public SpikeSettings SpikeFilterModeTL { get; } = new SpikeSettings();

        public TelvatraControllerOutputSettingsBase(int outputCount) : base(false, outputCount)
        {}


        /// <summary>
        /// Default parking values are a 4000 ms park duration, software park on, a 500 ms
        /// calibration delay after a software unpark and 5000 ms after a hardware unpark. The
        /// setters accept any int without range checks.
        /// </summary>
        private int _ParkDurationMS = 4000;
        private bool _UseSoftwarePark = true;
        private int _SoftwareUnparkCalibrationDelayMs = 500;
        private int _HardwareUnParkDelayMs = 5000;

        public bool FilterSerialPort(TaltaZa.Serial.SerialPortDescription description)
        {
            // Only descriptions whose iVID equals 0x403 are offered; every other serial port is
            // filtered out.
            return description.iVID == 0x403;
        }

        private bool _EnableDataLogging;
        public bool EnableDataLogging
        {
            get => _EnableDataLogging;
            set
            {
                if (_EnableDataLogging == value)
                    return;

                _EnableDataLogging = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors SerialPort and is not serialized; it is null until a port is chosen.
        /// </summary>
        [JsonIgnore]
        public string LoggingName => SerialPort;

        private string _CurrentLoggingFile;
        /// <summary>
        /// Runtime-only state that is excluded from JSON, so it starts null after the settings
        /// load.
        /// </summary>
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => _CurrentLoggingFile;
            set
            {
                if (string.Equals(_CurrentLoggingFile, value, StringComparison.Ordinal))
                    return;

                _CurrentLoggingFile = value;
                OnPropertyChanged();
            }
        }

        private string _SerialPort;
        public string SerialPort
        {
            get => _SerialPort;
            set
            {
                // Ordinal comparison, so a port name that differs only in letter case counts as a
                // change and raises notifications.
                if (string.Equals(_SerialPort, value, StringComparison.Ordinal))
                    return;

                _SerialPort = value;

                OnPropertyChanged(nameof(LoggingName));
                OnPropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                OnPropertyChanged();
            }
        }

        public void OnSerialPortChanged()
        {
            // Output comes from the base class; when it is null, the change is not forwarded.
            Output?.RaiseReservedSerialPortsChanged();
        }

        [JsonIgnore]
        public string PortDescription => SerialPort??"Unset";

        /// <summary>
        /// The power and standby options here all default to off.
        /// </summary>
        private bool _CheckActuatorsPowerAtStartup = false;
        public bool CheckActuatorsPowerAtStartup
        {
            get => _CheckActuatorsPowerAtStartup;
            set
            {
                if (_CheckActuatorsPowerAtStartup == value)
                    return;

                _CheckActuatorsPowerAtStartup = value;
                OnPropertyChanged();
            }
        }

        private bool _DisableStandby = false;
        public bool DisableStandby
        {
            get => _DisableStandby;
            set
            {
                if (_DisableStandby == value)
                    return;

                _DisableStandby = value;
                OnPropertyChanged();
            }
        }

        private bool _DisableMotorPowerOnIdle = false;
        public bool DisableMotorPowerOnIdle
        {
            get => _DisableMotorPowerOnIdle;
            set
            {
                if (_DisableMotorPowerOnIdle == value)
                    return;

                _DisableMotorPowerOnIdle = value;
                OnPropertyChanged();
            }
        }

        public int ParkDurationMS
        {
            get => _ParkDurationMS;
            set
            {
                if (_ParkDurationMS == value)
                    return;

                _ParkDurationMS = value;
                OnPropertyChanged();
            }
        }

        public bool UseSoftwarePark
        {
            get => _UseSoftwarePark;
            set
            {
                if (_UseSoftwarePark == value)
                    return;

                _UseSoftwarePark = value;
                OnPropertyChanged();
            }
        }

        public int SoftwareUnparkCalibrationDelayMs
        {
            get => _SoftwareUnparkCalibrationDelayMs;
            set
            {
                if (_SoftwareUnparkCalibrationDelayMs == value)
                    return;

                _SoftwareUnparkCalibrationDelayMs = value;
                OnPropertyChanged();
            }
        }

        public int HardwareUnParkDelayMs
        {
            get => _HardwareUnParkDelayMs;
            set
            {
                if (_HardwareUnParkDelayMs == value)
                    return;

                _HardwareUnParkDelayMs = value;
                OnPropertyChanged();
            }
        }

    }
}
