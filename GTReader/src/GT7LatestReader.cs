/*
 * Receives encrypted telemetry on a UDP port through the base reader, while a background thread
 * sends a heartbeat every two seconds. Each heartbeat is a single byte holding the chosen poll
 * version. It goes either to one console address or, when none or the broadcast address is given,
 * to the broadcast address of every active IPv4 interface. Incoming datagrams go through Convert,
 * which hands them to a GT7LatestDecrypt for decryption and marshaling and tags the packet with
 * the detected version letter. Dispose stops the poll thread and closes its socket before
 * disposing the base reader.
 */
using GameReaderCommon.UDP;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;

namespace GTReader
{
    public class GT7LatestReader : UDPTelemetryReaderBase<GT7LatestPacket>
    {
        private readonly IPEndPoint sendPort;
        private readonly Thread pollThread;
        private readonly UdpClient pollClient;

        public GT7PollVersion GT7PollVersion { get; }

        private readonly GT7LatestDecrypt decrypt = new GT7LatestDecrypt();
        private readonly bool useNicBroadcasts;

        /// <summary>
        /// GT7PollVersion must be assigned before the thread starts, because PollThread reads it
        /// once on entry to build the payload.
        /// </summary>
        public GT7LatestReader(int receivePort, int broadcastPort, GT7PollVersion gt7PollVersion, IPAddress consoleIP = null) : base(receivePort)
        {
            // A null console address and IPAddress.Broadcast both select per-interface
            // broadcasting. In that mode only the port of sendPort is used.
            useNicBroadcasts = consoleIP == null || consoleIP.Equals(IPAddress.Broadcast);
            sendPort = new IPEndPoint(consoleIP ?? IPAddress.Broadcast, broadcastPort);

            pollClient = new UdpClient();
            pollClient.EnableBroadcast = true;

            // IsBackground keeps this endless loop from holding the process open.
            pollThread = new Thread(PollThread) { IsBackground = true, Name = "GT7 poll thread" };
            GT7PollVersion = gt7PollVersion;
            pollThread.Start();
        }

        private void PollThread(object obj)
        {
            // The payload is built once, so the poll version cannot change while polling. It is
            // the enum value cast to a byte.
            byte[] versionByte = new byte[] { (byte)GT7PollVersion };
            while (true)
            {
                //Send heartbeat less frequently
                Thread.Sleep(2000);

                // Interfaces are enumerated again on every cycle, so an adapter that comes up or
                // changes address is reached on the next send.
                if (useNicBroadcasts)
                {
                    foreach (IPAddress broadcastIp in GetIPv4BroadcastAddresses())
                    {
                        pollClient.Send(versionByte, versionByte.Length, new IPEndPoint(broadcastIp, sendPort.Port));
                    }
                }
                else
                {
                    pollClient.Send(versionByte, versionByte.Length, sendPort);
                }
            }
        }

        /// <summary>
        /// Keeps interfaces that are up, not loopback and IPv4-capable, takes their IPv4 unicast
        /// addresses that have a mask, and reduces each to its subnet broadcast. Distinct drops
        /// repeats when two addresses share a subnet. When nothing qualifies the array is empty and
        /// that cycle sends nothing.
        /// </summary>
        private static IPAddress[] GetIPv4BroadcastAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic =>
                    nic.OperationalStatus == OperationalStatus.Up &&
                    nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    nic.Supports(NetworkInterfaceComponent.IPv4))
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Where(addr =>
                    addr.Address.AddressFamily == AddressFamily.InterNetwork &&
                    addr.IPv4Mask != null)
                .Select(addr => GetBroadcastAddress(addr.Address, addr.IPv4Mask))
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Sets every host bit to 1 by OR-ing each address byte with the inverted mask byte. An
        /// address byte of 20 gives 20 under mask byte 255 and 255 under mask byte 0.
        /// </summary>
        private static IPAddress GetBroadcastAddress(IPAddress address, IPAddress mask)
        {
            byte[] ipBytes = address.GetAddressBytes();
            byte[] maskBytes = mask.GetAddressBytes();
            byte[] broadcastBytes = new byte[ipBytes.Length];

            for (int i = 0; i < ipBytes.Length; i++)
            {
                broadcastBytes[i] = (byte)(ipBytes[i] | ~maskBytes[i]);
            }

            return new IPAddress(broadcastBytes);
        }

        /// <summary>
        /// Decrypt returns the detected version letter along with the plaintext, and the letter is
        /// stored on the packet for HasPacketC.
        /// </summary>
        public override GT7LatestPacket Convert(byte[] data)
        {
            (char detectedVersion, byte[] decryptedData) = decrypt.Decrypt(data);

            // Convert to packet
            GT7LatestPacket packet = decrypt.ToPacket(decryptedData);
            packet.detectedPacketVersion = detectedVersion.ToString();

            return packet;
        }

        /// <summary>
        /// Aborts the sender thread before closing the client it sends on, then disposes the base
        /// reader.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            pollThread?.Abort();
            pollClient?.Close();
            pollClient?.Dispose();

            base.Dispose(disposing);
        }
    }
}
