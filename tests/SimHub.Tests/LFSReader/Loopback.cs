using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SimHub.Tests.LFSReader
{
    /// <summary>Loopback helpers: a free port, one datagram, and a bounded wait.</summary>
    internal static class Loopback
    {
        private static int next = 20000 + new Random().Next(5000);

        /// <summary>
        /// A free port below the ephemeral range, so that it cannot be the one another test has
        /// just been handed by the system for its own reader.
        /// </summary>
        public static int FreeUdpPort()
        {
            while (true)
            {
                var port = Interlocked.Increment(ref next);
                try
                {
                    using (new UdpClient(new IPEndPoint(IPAddress.Any, port)))
                        return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        public static void Send(int port, byte[] data)
        {
            using (var sender = new UdpClient())
                sender.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>Sends the datagram every 50 ms until the condition holds (at most 3 s).</summary>
        public static bool SendUntil(int port, byte[] data, Func<bool> done)
        {
            for (var i = 0; i < 60; i++)
            {
                Send(port, data);
                Thread.Sleep(50);
                if (done())
                    return true;
            }
            return false;
        }

        public static bool WaitFor(Func<bool> done)
        {
            for (var i = 0; i < 60; i++)
            {
                if (done())
                    return true;
                Thread.Sleep(50);
            }
            return done();
        }
    }
}
