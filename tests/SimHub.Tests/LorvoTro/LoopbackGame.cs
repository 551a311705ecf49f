using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SimHub.Tests.LorvoTro
{
    /// <summary>
    /// The loopback tests run alone, after the others: their polling would otherwise hold the
    /// thread pool that other tests' readers forward with.
    /// </summary>
    [Xunit.CollectionDefinition(LoopbackGame.Collection, DisableParallelization = true)]
    public class LoopbackCollection
    {
    }

    /// <summary>
    /// Stands in for the game: sends its datagrams to a reader listening on 127.0.0.1.
    /// </summary>
    internal static class LoopbackGame
    {
        public const string Collection = "LorvoTro loopback";

        public static int FreePort()
        {
            var l = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var port = ((IPEndPoint)l.Client.LocalEndPoint).Port;
            l.Close();
            return port;
        }

        public static void Send(int port, byte[] datagram)
        {
            using (var c = new UdpClient())
            {
                c.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        /// <summary>
        /// Sends the datagrams again until the condition holds (the reader may still be binding),
        /// for at most three seconds.
        /// </summary>
        public static bool SendUntil(int port, Func<bool> done, params byte[][] datagrams)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 3000)
            {
                foreach (var d in datagrams) Send(port, d);
                Thread.Sleep(30);
                if (done()) return true;
            }
            return done();
        }
    }
}
