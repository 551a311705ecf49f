/*
 * Holds settings for a controller reached through one serial port, with optional data logging, and
 * defaults to three actuators. Changing the port first raises change notifications for
 * PortDescription and LoggingName, because both are derived from it. It then calls
 * RaiseReservedSerialPortsChanged on Output when Output is set, and finally notifies for
 * SerialPort itself. Ports hands that single port to shared code as a wrapper with getter and
 * setter lambdas, so it can be read and assigned like any other port.
 */
using TaltaZa.Serial;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3_V2OutputSettings : SMC3_V2OutputSettingsBase, IDebugLoggableSerialPortSettings
    {
        string serialPort;
        bool enableDataLogging;
        string currentLoggingFile;

        public SMC3_V2OutputSettings(int actuators = 3) : base(actuators)
        {

        }
        /// <summary>
        /// A parameterless overload is kept beside the optional-parameter one, because a default
        /// argument does not make a constructor parameterless for reflection or for new()
        /// constraints. It is also the overload chosen by a derived class's implicit base() call.
        /// </summary>
        public SMC3_V2OutputSettings() : base(3)
        {

        }

        public override IEnumerable<SerialPortWrapper> Ports
        {
            get
            {                
                yield return new SerialPortWrapper(() => SerialPort, (v) => SerialPort = v, "SerialPort", "Controller serial port", this);
            }
        }        

        public string SerialPort
        {
            get => serialPort;
            set
            {
                // Ordinal comparison treats null and null as equal, so repeated assignments,
                // including null to null, raise nothing.
                if (string.Equals(serialPort, value, StringComparison.Ordinal))
                {
                    return;
                }

                serialPort = value;
                RaisePropertyChanged(nameof(PortDescription));
                RaisePropertyChanged(nameof(LoggingName));
                OnSerialPortChanged();
                RaisePropertyChanged();                
            }
        }
        public void OnSerialPortChanged()
        {
            Output?.RaiseReservedSerialPortsChanged();
        }

        /// <summary>
        /// This is derived and not persisted, and a null port shows as "Unset".
        /// </summary>
        [JsonIgnore]
        public override string PortDescription => SerialPort ?? "Unset";

        public bool EnableDataLogging
        {
            get => enableDataLogging;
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

        /// <summary>
        /// This is not persisted, so it is empty after loading until it is assigned again.
        /// </summary>
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => currentLoggingFile;
            set
            {
                if (string.Equals(currentLoggingFile, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentLoggingFile = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This mirrors SerialPort, which is why the SerialPort setter raises a change for it.
        /// </summary>
        [JsonIgnore]
        public string LoggingName => SerialPort;
    }
}
