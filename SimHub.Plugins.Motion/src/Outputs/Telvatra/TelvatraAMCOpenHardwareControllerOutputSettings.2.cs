/*
 * Stores the settings for the AMC open-hardware controller output: serial port, update interval
 * and data logging. Setters skip equal values and otherwise raise PropertyChanged. Changing the
 * port also refreshes the two names derived from it and tells the owning output that its reserved
 * ports changed. The derived names and the current logging file are marked JsonIgnore, so Json.NET
 * leaves them out while it writes the port, interval and logging flag.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using System;
using TaltaZa;
using static WelraLix.Configuration.LocalizationPaths;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    /// <summary>
    /// Seven outputs, with the same port and logging members as
    /// TelvatraControllerOutputSettingsBase. It has no parking, standby, power or spike options.
    /// </summary>
    public class TelvatraAMCOpenHardwareControllerOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings, IDebugLoggableSerialPortSettings
    {
        public TelvatraAMCOpenHardwareControllerOutputSettings() : base(false, 7) 
        {}


        /// <summary>
        /// Defaults to 2 ms; the setter accepts any int, including zero or negatives, without
        /// checking.
        /// </summary>
        private int _UpdateIntervalMs = 2;
        public int UpdateIntervalMs
        {
            get => _UpdateIntervalMs;
            set
            {
                if (_UpdateIntervalMs == value)
                    return;

                _UpdateIntervalMs = value;
                OnPropertyChanged();
            }
        }

        public bool FilterSerialPort(TaltaZa.Serial.SerialPortDescription description)
        {
            // Accepts every port description, unlike the shared Telvatra base, which keeps only
            // descriptions whose iVID is 0x403.
            return true;
        }

        private string _SerialPort;
        public string SerialPort
        {
            get => _SerialPort;
            set
            {
                if (string.Equals(_SerialPort, value, StringComparison.Ordinal))
                    return;

                _SerialPort = value;

                // The dependent names are announced before the reserved-port notice and before
                // SerialPort itself.
                OnPropertyChanged(nameof(LoggingName));
                OnPropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                OnPropertyChanged();
            }
        }

        public void OnSerialPortChanged()
        {
            Output?.RaiseReservedSerialPortsChanged();
        }

        private bool _EnableDataLogging = false;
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

        private string _CurrentLoggingFile;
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

        [JsonIgnore]
        public string LoggingName => SerialPort;

        [JsonIgnore]
        public string PortDescription => SerialPort??"Unset";

        
    }
}
