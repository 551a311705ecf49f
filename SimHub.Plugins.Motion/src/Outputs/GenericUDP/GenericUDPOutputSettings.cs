using System.IO.Ports;
using System.Net;
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.GenericCommon;

namespace SimHub.Plugins.Motion.Outputs.GenericUDP
{
    public class GenericUDPOutputSettings : ActuatorOrderingSettingsBase
    {
        public GenericProtocolDefinition GenericProtocolDefinition { get; } = new GenericProtocolDefinition();

        private IPAddress targetIPAddress = IPAddress.Parse("127.0.0.1");
        private int targetPort = 11000;
        private bool checkTargetUsingPing;

        public GenericUDPOutputSettings() : base(true, 10)
        {
            var port = new SerialPort();
        }

        /// <summary>
        /// IPAddressConverter reads and writes the address in the saved JSON.
        /// </summary>
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress TargetIPAddress
        {
            get => targetIPAddress;
            set
            {
                // Equals compares by value, so setting an equal address raises no notification.
                if (Equals(targetIPAddress, value)) return;
                targetIPAddress = value;
                OnPropertyChanged(nameof(PortDescription));
                OnPropertyChanged(nameof(TargetIPAddress));
            }
        }

        public int TargetPort
        {
            get => targetPort;
            set
            {
                if (targetPort == value) return;
                targetPort = value;
                OnPropertyChanged(nameof(PortDescription));
                OnPropertyChanged(nameof(TargetPort));
            }
        }

        public bool CheckTargetUsingPing
        {
            get => checkTargetUsingPing;
            set
            {
                if (checkTargetUsingPing == value) return;
                checkTargetUsingPing = value;
                OnPropertyChanged(nameof(CheckTargetUsingPing));
            }
        }

        [JsonIgnore]
        public string PortDescription => $"{TargetIPAddress}:{TargetPort}";
    }
}
