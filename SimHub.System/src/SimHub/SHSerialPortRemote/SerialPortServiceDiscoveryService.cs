using System.ServiceModel;
using System.ServiceModel.Description;
using System;

namespace SimHub.SHSerialPortRemote
{
    public class SerialPortServiceDiscoveryService
    {
        public static SerialPortServiceDiscoveryService Instance { get; } = new SerialPortServiceDiscoveryService();

        public event EventHandler RemoteServerDiscovered;
        private string[] KnownServers { get; set; } = new string[0];

        public string[] GetKnownServers() => KnownServers;
        public void init() { }

        public string? GetServiceAddress(string hostAndPort) =>
            "net.tcp://" + hostAndPort + "/SerialPortService";

    }
}
