/*
 * Holds the saved settings for the Motion4Sim output and raises change notifications for the UI.
 * Each setter returns early when the value is unchanged, so repeating a value fires no
 * notification. Properties marked JsonIgnore are derived from other state or only used at runtime,
 * so they are left out of serialized settings.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using System;
using TaltaZa.Serial;
using static Simhub.Plugins.Motion.Models.PropertyNames;

namespace SimHub.Plugins.Motion.Outputs.Motion4sim
{
    public class Motion4simControllerOutputSettings : ActuatorOrderingSettingsBase, ISerialPortSettings, IDebugLoggableSerialPortSettings
    {
        private bool _EnableDataLogging;
        private string _CurrentLoggingFile;
        private string _SerialPort;
        private bool _CalibrateAndPutOnlineAtStart;

        /// <summary>
        /// The 8 matches the output's ProtocolAxis count.
        /// </summary>
        public Motion4simControllerOutputSettings() : base(true, 8)
        {
        }

        /// <summary>
        /// Every port is accepted; no description is filtered out.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description) => true;

        public bool EnableDataLogging
        {
            get => _EnableDataLogging;
            set
            {
                if (_EnableDataLogging == value) return;
                _EnableDataLogging = value;
                RaisePropertyChanged(PropertyNames.EnableDataLogging);
            }
        }
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get => _CurrentLoggingFile;
            set
            {
                if (string.Equals(_CurrentLoggingFile, value, StringComparison.Ordinal)) return;
                _CurrentLoggingFile = value;
                RaisePropertyChanged(PropertyNames.CurrentLoggingFile);
            }
        }
        [JsonIgnore]
        public string LoggingName => SerialPort;


        public string SerialPort
        {
            get => _SerialPort;
            set
            {
                if (string.Equals(_SerialPort, value, StringComparison.Ordinal)) return;
                _SerialPort = value;
                // LoggingName and PortDescription are computed from this value, so their
                // notifications are raised here too, and the owning output is told that reserved
                // ports changed.
                RaisePropertyChanged(PropertyNames.LoggingName);
                RaisePropertyChanged(PropertyNames.PortDescription);
                OnSerialPortChanged();
                RaisePropertyChanged(PropertyNames.SerialPort);
            }
        }
        public void OnSerialPortChanged()
        {
            // Null-conditional, so nothing happens while no output is attached.
            this.Output?.RaiseReservedSerialPortsChanged();
        }

        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";

        public bool CalibrateAndPutOnlineAtStart
        {
            get => _CalibrateAndPutOnlineAtStart;
            set
            {
                if (_CalibrateAndPutOnlineAtStart == value) return;
                _CalibrateAndPutOnlineAtStart = value;
                RaisePropertyChanged(PropertyNames.CalibrateAndPutOnlineAtStart);
            }
        }
    }
}
