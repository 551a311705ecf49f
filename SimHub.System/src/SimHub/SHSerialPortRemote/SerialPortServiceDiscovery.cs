/*
 * Finds SerialPortService hosts on the local network with WS-Discovery over UDP multicast,
 * matching the ISerialPortService contract and the urn:simhub:serial scope, and returns each host
 * as a host:port string.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.ServiceModel.Dispatcher;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace SimHub.SHSerialPortRemote
{
    public static class SerialPortServiceDiscovery
    {
        public static async Task<List<string>> FindServiceAddresses(TimeSpan timeout)
        {
            string scope = "urn:simhub:serial";
            var udpc = new UdpDiscoveryEndpoint();
            using (var client = new DiscoveryClient(udpc))
            {
                var criteria = new FindCriteria(
                    typeof(SimHub.SHSerialPortRemote.ISerialPortService)
                )
                {
                    Duration = timeout
                };

                if (!string.IsNullOrWhiteSpace(scope))
                    criteria.Scopes.Add(new Uri(scope));

                var result = await client.FindTaskAsync(criteria);

                // Return "host:port" (no IPs dependency)
                return result.Endpoints
                    .Select(e => e.Address.Uri.Host + ":" + e.Address.Uri.Port)
                    .ToList();
            }
        }
    }
}
