/*
 * Sends one byte payload to every endpoint in ForwardTargets in parallel, reusing a UdpClient
 * stored per endpoint in the clients dictionary.
 */
using LiteDB;
using Newtonsoft.Json;
using SimHub;
using SimHub.Plugins;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TaltaZa.Extensions;

namespace GameReaderCommon
{
    public class UDPFordarder
    {
        private Dictionary<string, UdpClient> clients = new Dictionary<string, UdpClient>();
        public List<IPEndPoint> ForwardTargets { get; set; } = new List<IPEndPoint>();
        public void Forward(byte[] data)
        {
            if (ForwardTargets.Count > 0)
            {
                // Parallel.ForEach returns only after every target has been attempted.
                Parallel.ForEach(ForwardTargets,(target)=>
                {
                    try
                    {
                        // The key joins address and port with "|", so two ports on one host get
                        // separate clients.
                        clients.GetOrAdd(target.Address.ToString() + "|" + target.Port.ToString(), () =>
                        {
                            return new UdpClient(target.Address.ToString(), target.Port);
                        }, true).Send(data, data.Length);
                    }
                    catch(Exception ex)
                    {                       
                        // Logging here keeps one failing target from stopping sends to the others.
                        Logging.Current.Error(ex);
                    }
                });
                
            }
        }
    }
}
