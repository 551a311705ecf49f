/*
 * Receives GTPacket datagrams through the base UDP reader, decrypts them with the key for the
 * configured game version and derives extra fields through GTDecrypt. A separate thread sends the
 * single byte 'A' every two seconds to the console address, or to the broadcast address when none
 * is given.
 */
using GameReaderCommon.UDP;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GTReader
{
    public class GTReader : UDPTelemetryReaderBase<GTPacket>
    {
        private IPEndPoint sendPort;
        private Thread pollThread;
        private UdpClient pollClient;

        public GTVersion Gtversion { get; }

        GTDecrypt decrypt = new GTDecrypt();

        public GTReader(int receivePort, int broadcastPort, GTVersion gtversion, IPAddress consoleIP = null) : base(receivePort)
        {
            sendPort = new IPEndPoint(consoleIP ?? IPAddress.Broadcast, broadcastPort);

            // This is a foreground thread; it runs until Dispose aborts it.
            pollThread = new Thread(PollThread);
            pollClient = new UdpClient();
            pollClient.EnableBroadcast = true;
            pollThread.Start();
            Gtversion = gtversion;
        }

        private void PollThread(object obj)
        {
            while (true)
            {
                Thread.Sleep(2000);
                pollClient.Send(new[] { (byte)'A' }, 1, sendPort);
            }
        }

        /// <summary>
        /// One GTDecrypt serves every call, so its memory of the previous packet carries across
        /// datagrams.
        /// </summary>
        public override GTPacket Convert(byte[] data)
        {
            byte[] decryptedData = decrypt.Decrypt(data, Gtversion);
            return decrypt.ToPacket(decryptedData);
        }

        protected override void Dispose(bool disposing)
        {
            pollThread?.Abort();
            pollThread = null;

            base.Dispose(disposing);
        }
    }
}
