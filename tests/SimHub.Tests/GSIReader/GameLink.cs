using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace SimHub.Tests.GSIReader
{
    /// <summary>
    /// Test-side stand-in for a game: packs telemetry structs as the game lays them out, sends
    /// them to the reader on 127.0.0.1 and waits for the manager to publish a frame.
    /// </summary>
    internal static class GameLink
    {
        public static byte[] Pack<T>(T value, int length = -1) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            var bytes = new byte[size];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            if (length >= 0 && length != size)
            {
                Array.Resize(ref bytes, length);
            }
            return bytes;
        }

        public static int FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        public static void Send(int port, byte[] datagram)
        {
            using (var client = new UdpClient())
            {
                client.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        /// <summary>
        /// Repeats the game's action until the condition holds; false when it never did within
        /// the timeout.
        /// </summary>
        public static bool WaitFor(Action game, Func<bool> condition, int timeoutMs = 4000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                game?.Invoke();
                Thread.Sleep(50);
                if (condition()) return true;
            }
            return false;
        }
    }
}
