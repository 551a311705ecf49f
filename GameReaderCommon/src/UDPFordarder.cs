/*
 * Resends each raw datagram to every configured target endpoint in parallel. One UdpClient is
 * created per address-and-port key on first use and reused afterwards, and IUDPForward exposes the
 * target list on readers.
 */
using static SimHub.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TaltaZa.Extensions.DictionnaryExtensions;

namespace GameReaderCommon
{
    public interface IUDPForward
    {
        List<IPEndPoint> UDPForwardTargets { get; set; }
    }

    public class UDPFordarder
    {
        private Dictionary<String, UdpClient> clients = new Dictionary<string, UdpClient>();

        public List<IPEndPoint> ForwardTargets { get; set; } = new List<IPEndPoint>();

        /// <summary>
        /// With no targets nothing is sent; a send failure for one target is logged and does not
        /// stop the others.
        /// </summary>
        public void Forward(byte[] data)
        {
            if (ForwardTargets.Count > 0)
            {
                Parallel.ForEach(ForwardTargets, (target) =>
                {
                    try
                    {
                        UdpClient client = clients.GetOrAdd(target.Address.ToString() + "|" + target.Port.ToString(), (() =>
                        {
                            return new UdpClient(target.Address.ToString(), target.Port);
                        }), true);

                        client.Send(data, data.Length);
                    }
                    catch (Exception ex)
                    {
                        SimHub.Logging.Current.Error(ex);
                    }
                });
            }
        }
    }
}
