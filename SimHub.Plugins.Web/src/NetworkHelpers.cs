// Written for the web part: the address that WebPlugin suggests for its server; no file declared it.
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SimHub.Plugins.Web
{
    public static class NetworkHelpers
    {
        /// <summary>
        /// The first IPv4 address of an interface that is up and has a gateway (the same rule as
        /// WebPlugin.GetAvailableIPv4); the loopback address when there is none.
        /// </summary>
        public static string GetLocalIPv4(NetworkInterface[] interfaces)
        {
            interfaces = interfaces ?? NetworkInterface.GetAllNetworkInterfaces();
            var address = interfaces
                .Where(i => i.OperationalStatus == OperationalStatus.Up)
                .Select(i => i.GetIPProperties())
                .Where(p => p.GatewayAddresses.FirstOrDefault() != null)
                .SelectMany(p => p.UnicastAddresses)
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address?.Address.ToString() ?? "127.0.0.1";
        }
    }
}
