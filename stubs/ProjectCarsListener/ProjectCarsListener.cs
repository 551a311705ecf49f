// Stand-in for ProjectCarsListener.ProjectCarsListener (outside assembly, no package): listens for
// Project CARS 1 datagrams on a UDP port, forwards each to the forward targets, and raises one
// event per packet type with the packet laid out as the game sends it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using ProjectCarsListener.Packets;

namespace ProjectCarsListener
{
    public class ProjectCarsListener : IDisposable
    {
        private UdpClient client;
        private Thread thread;
        private volatile bool running;

        public ProjectCarsListener(int port)
        {
            Port = port;
        }

        public int Port { get; }

        public List<IPEndPoint> ForwardTargets { get; set; } = new List<IPEndPoint>();

        public event Action<sTelemetryData> Telemetry;
        public event Action<sParticipantInfoStrings> ParticipantInfoStrings;
        public event Action<sParticipantInfoStringsAdditional> ParticipantInfoStringsAdditional;

        public void Start()
        {
            if (running) return;
            client = new UdpClient(Port);
            running = true;
            thread = new Thread(Listen) { IsBackground = true, Name = "ProjectCarsListener" };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            client?.Close();
            client = null;
        }

        public void Dispose() => Stop();

        private void Listen()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (running)
            {
                byte[] data;
                try
                {
                    data = client.Receive(ref from);
                }
                catch (Exception)
                {
                    if (!running) return;
                    continue;
                }
                foreach (var target in ForwardTargets ?? new List<IPEndPoint>())
                {
                    try { client.Send(data, data.Length, target); } catch (SocketException) { }
                }
                Dispatch(data);
            }
        }

        /// <summary>
        /// The low 2 bits of the third byte give the packet type; a datagram shorter than its
        /// packet is dropped.
        /// </summary>
        private void Dispatch(byte[] data)
        {
            if (data == null || data.Length < 3) return;
            switch (data[2] & 0x03)
            {
                case 0:
                    if (data.Length >= Marshal.SizeOf(typeof(sTelemetryData))) Telemetry?.Invoke(Read<sTelemetryData>(data));
                    break;
                case 1:
                    if (data.Length >= Marshal.SizeOf(typeof(sParticipantInfoStrings))) ParticipantInfoStrings?.Invoke(Read<sParticipantInfoStrings>(data));
                    break;
                case 2:
                    if (data.Length >= Marshal.SizeOf(typeof(sParticipantInfoStringsAdditional))) ParticipantInfoStringsAdditional?.Invoke(Read<sParticipantInfoStringsAdditional>(data));
                    break;
            }
        }

        private static T Read<T>(byte[] data) where T : class
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
