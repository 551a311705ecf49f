/*
 * Receives UDP telemetry datagrams on a local port in a background thread, converts each to a
 * packet of type T, keeps it as the latest sample with a timestamp, and forwards the raw bytes to
 * the configured endpoints. The constructor binds the socket and starts the thread. The loop tries
 * to bind again on each pass while no socket exists, so a port that is busy at startup can be
 * picked up later. Dispose, which also runs on application exit, sets the flag that ends the loop
 * and closes the socket.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using TaltaZa;

namespace LorvoTro
{
    public class TelemetryReader<T> : IDisposable, IUDPForward where T : CMPacket
    {
        /// <summary>
        /// Each received datagram is passed to it unchanged, after it has been converted and
        /// stored.
        /// </summary>
        private UDPFordarder forwarder = new UDPFordarder();

        public List<IPEndPoint> UDPForwardTargets
        {
            get => forwarder.ForwardTargets;
            set => forwarder.ForwardTargets = value;
        }

        public int RPMRatio(bool isF1) => isF1 ? 1 : 10;

        /// <summary>
        /// Under F1 gearing the value is shifted by one: 0 gives "R", 1 gives "N" and 3 gives "2".
        /// Otherwise 0 gives "N", -1 or 10 gives "R", and 4 gives "4".
        /// </summary>
        public string GetGear(int gear, bool isF1)
        {
            if (isF1)
            {
                if (gear == 0) return "R";
                if (gear == 1) return "N";
                return (gear - 1).ToString();
            }
            else
            {
                if (gear == 0) return "N";
                if (gear == -1 || gear == 10) return "R";
                return gear.ToString();
            }
        }

        public bool F1Gearing { get; set; }

        private T latestData;
        private Thread telemCaptureThread;

        private IPEndPoint senderIP = new IPEndPoint(IPAddress.Any, 0);
        private UDPChecker checker = new UDPChecker();

        public int port;

        /// <summary>
        /// Setup exceptions are swallowed, so construction does not throw. If binding fails here,
        /// the capture loop retries it.
        /// </summary>
        public TelemetryReader(bool forceF1, int port = 20777)
        {
            try
            {
                this.port = port;
                F1Gearing = forceF1;
                InitUdp(port);
                StartListening();
                Application.ApplicationExit += Application_ApplicationExit;
            }
            catch
            {
            }
        }

        private UdpClient udpSocket;

        private void InitUdp(int port)
        {
            try
            {
                // Binding happens only when no socket exists, the reader is not disposed and the
                // checker does not report the port as busy. Because this runs on every loop pass,
                // it does nothing once bound.
                if (udpSocket == null && !disposedValue && !checker.IsBusy(port))
                {
                    udpSocket = new UdpClient();
                    // Address reuse and non-exclusive use must be set before Bind so that other
                    // sockets can share the port.
                    udpSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udpSocket.ExclusiveAddressUse = false;
                    IPEndPoint localEp = new IPEndPoint(System.Net.IPAddress.Any, port);
                    udpSocket.Client.Bind(localEp);
                }
            }
            catch
            {
                // A null socket makes the loop sleep for one second and try again.
                udpSocket = null;
            }
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Between 500 and 5000 ms of silence, both flags are true. Before the first packet,
        /// LastDataReceived is DateTime.MinValue, so IsRunning is false and IsPaused is true.
        /// </summary>
        public bool IsRunning => (DateTime.Now - LastDataReceived).TotalMilliseconds < 5000;
        public bool IsPaused => (DateTime.Now - LastDataReceived).TotalMilliseconds > 500;

        public T LatestData
        {
            get { return latestData; }
            set
            {
                latestData = value;
            }
        }
        public DateTime LastDataReceived { get; private set; }
        public string F1GearingCurrentProcesseName { get; private set; }

        private void FetchData()
        {
            while (!disposedValue)
            {
                InitUdp(port);
                if (udpSocket != null)
                    try
                    {
                        // A timeout of 0 makes Receive block until a datagram arrives.
                        udpSocket.Client.ReceiveTimeout = 0;
                        // senderIP is overwritten with the source of each datagram.
                        var data = udpSocket.Receive(ref senderIP);
                        var candidate = PacketUtilities.ConvertToPacket<T>(data);
                        // The current F1Gearing setting is stamped on each packet before it is
                        // published.
                        candidate.IsF1Gearing = F1Gearing;
                        LatestData = candidate;
                        LastDataReceived = DateTime.Now;
                        forwarder.Forward(data);
                    }
                    catch (ObjectDisposedException) { break; }
                    catch (ThreadAbortException) { throw; }
                    catch (Exception) { Thread.Sleep(1000); }
                else
                    Thread.Sleep(1000);
            }
        }

        private void StartListening()
        {
            if (telemCaptureThread == null)
            {
                // The null check keeps this to one capture thread. Marking it as background stops
                // it from keeping the process alive.
                telemCaptureThread = new Thread(FetchData);
                telemCaptureThread.IsBackground = true;
                telemCaptureThread.Start();
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // Pour détecter les appels redondants

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The flag is set first so that FetchData stops on its next check and InitUdp will
                // not bind again.
                disposedValue = true;

                if (disposing)
                {
                    if (telemCaptureThread != null)
                    {
                        telemCaptureThread = null;
                    }
                    if (udpSocket != null)
                    {
                        // Errors from Close are ignored. Clearing the field keeps a second Dispose
                        // from closing the socket again.
                        try { udpSocket.Close(); } catch { }
                        udpSocket = null;
                    }
                }

                disposedValue = true;
            }
        }

        // Ce code est ajouté pour implémenter correctement le modèle supprimable.
        public void Dispose()
        {
            // Ne modifiez pas ce code. Placez le code de nettoyage dans Dispose(bool disposing) ci-dessus.
            Dispose(true);
        }
        #endregion
    }
}
