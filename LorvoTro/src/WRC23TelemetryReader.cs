/*
 * Listens for UDP telemetry on two ports, the given one for updates and the next one for events,
 * each on its own background thread. Each thread loops InitUdp then Receive, so a socket that
 * could not be bound is retried about once a second until Dispose. Packets are identified by their
 * four-character code and folded into the shared latestData container, and LastDataReceived drives
 * IsRunning and IsPaused. Dispose, also hooked to application exit, sets disposedValue and closes
 * both sockets so the loops stop.
 */
using LorvoTro.WRC23;
using GameReaderCommon;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace LorvoTro
{
    public class WRC23TelemetryReader : IDisposable
    {
        /// <summary>
        /// One checker is shared by every reader instance and is consulted before binding a port.
        /// </summary>
        private static UDPChecker checker = new UDPChecker();
        private Thread updatesCaptureThread;
        private Thread eventsCaptureThread;
        private UdpClient udpSocketUpdates = null;
        private UdpClient udpSocketEvents = null;
        public int port;

        /// <summary>
        /// True while data arrived within the last 5 s. With no packet yet, LastDataReceived is
        /// DateTime.MinValue and this is false.
        /// </summary>
        public bool IsRunning
        {
            get { return (DateTime.UtcNow - LastDataReceived).TotalMilliseconds < 5000; }
        }

        /// <summary>
        /// Reports paused after 500 ms of silence, so between 0.5 s and 5 s without packets the
        /// reader is both running and paused.
        /// </summary>
        public bool IsPaused
        {
            get { return (DateTime.UtcNow - LastDataReceived).TotalMilliseconds > 500; }
        }

        WRC23TelemetryContainer latestData = new WRC23TelemetryContainer();
        IPEndPoint senderIP = new IPEndPoint(IPAddress.Any, 0);

        /// <summary>
        /// Binds both sockets before starting the threads. Any socket left null here is created
        /// later by the thread loops through InitUdp.
        /// </summary>
        public WRC23TelemetryReader(int port = 20777)
        {
            try
            {
                this.port = port;
                udpSocketUpdates = InitUdp(disposedValue, udpSocketUpdates, port);
                udpSocketEvents = InitUdp(disposedValue, udpSocketEvents, port + 1);
                StartListening();
                Application.ApplicationExit += Application_ApplicationExit;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the given socket unchanged unless it is null, the reader is not disposed and the
        /// checker reports the port free. In that case it binds a new shared-address socket on all
        /// interfaces, or returns null if binding throws.
        /// </summary>
        private static UdpClient InitUdp(bool disposedValue, UdpClient udpSocket, int port)
        {
            try
            {
                if (udpSocket == null && !disposedValue && !checker.IsBusy(port))
                {
                    udpSocket = new UdpClient();
                    // ReuseAddress and non-exclusive use let another socket bind the same port.
                    udpSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udpSocket.ExclusiveAddressUse = false;
                    IPEndPoint ipep = new IPEndPoint(IPAddress.Any, port);
                    udpSocket.Client.Bind(ipep);
                }


            }
            catch
            {
                udpSocket = null;
            }



            return udpSocket;
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Dispose();

        }

        public WRC23TelemetryContainer LatestData { get => latestData; set => latestData = value; }
        public DateTime LastDataReceived { get; private set; }



        private void Receive(UdpClient udpSocket)
        {
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            if (udpSocket != null)
            {
                try
                {
                    // A timeout of 0 waits without limit, so this thread blocks until a datagram
                    // arrives or the socket is closed.
                    udpSocket.Client.ReceiveTimeout = 0;
                    var data = udpSocket.Receive(ref remoteEndPoint);


                    // Only the header is decoded first, and its four-character code picks the full
                    // packet layout. Unknown codes are ignored without touching LastDataReceived.
                    WRC23Header header = data.ConvertToPacket<WRC23Header>();
                    string identifier  = header.Get4CC();
                    switch (identifier)
                    {
                        case "SESS":
                            WRC23SessionStart sessStart = data.ConvertToPacket<WRC23SessionStart>();
                            // A session start replaces the whole container, dropping everything
                            // held from the previous session.
                            latestData = new WRC23TelemetryContainer() { SessionStart = sessStart };
                            latestData.LastSessionStateChangedAt = DateTime.UtcNow;
                            LastDataReceived = DateTime.UtcNow;
                            break;
                        case "SESU":
                            // Update datagrams whose length differs from the struct size are
                            // dropped and do not refresh LastDataReceived.
                            if (Marshal.SizeOf<LorvoTro.WRC23.WRC23SessionUpdate>() != data.Length)
                                break;
                            latestData.LastSessionState = SessionState.Running;
                            // Yaw, pitch and roll plus local velocity and acceleration are derived
                            // once here and cached beside the raw update.
                            latestData.LastSessionStateChangedAt = DateTime.UtcNow; var sessUpdate = data.ConvertToPacket<WRC23SessionUpdate>();
                            latestData.SessionUpdate = sessUpdate;
                            latestData.SessionUpdateYawPitchRoll = sessUpdate.GetYawPitchRoll();
                            latestData.SessionUpdateLocalVelocity = sessUpdate.GetLocalVelocity();
                            latestData.SessionUpdateLocalAcceleration = sessUpdate.GetLocalAcceleration();

                            LastDataReceived = DateTime.UtcNow;
                            break;
                        case "SESE":
                            WRC23SessionEvent sessEnd = data.ConvertToPacket<WRC23SessionEvent>();
                            latestData.SessionEnd = sessEnd;
                            LastDataReceived = DateTime.UtcNow;
                            break;
                        case "SESP":
                            WRC23SessionEvent sessPause = data.ConvertToPacket<WRC23SessionEvent>();
                            latestData.SessionPause = sessPause;
                            latestData.LastSessionState = SessionState.Paused;
                            latestData.LastSessionStateChangedAt = DateTime.UtcNow;
                            LastDataReceived = DateTime.UtcNow;
                            break;
                        case "SESR":
                            WRC23SessionEvent sessResume = data.ConvertToPacket<WRC23SessionEvent>();
                            latestData.SessionResume = sessResume;
                            latestData.LastSessionState = SessionState.Running;
                            latestData.LastSessionStateChangedAt = DateTime.UtcNow;
                            LastDataReceived = DateTime.UtcNow;
                            break;
                    }


                }
                catch (ObjectDisposedException)
                {
                    // just ignore these ones, nothing to look at
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception)
                {
                    // Any other failure pauses this thread for 1 s before the loop tries again.
                    Thread.Sleep(1000);
                }
            }
            else
            {
                // With no socket yet, such as when the port was busy, waiting 1 s keeps the retry
                // loop from spinning.
                Thread.Sleep(1000);
            }

        }


        /// <summary>
        /// This loop serves the updates port. It checks disposedValue only between receives, so it
        /// ends after the current blocking Receive returns.
        /// </summary>
        private void FetchUpdatesData()
        {

            while (!disposedValue)
            {
                udpSocketUpdates = InitUdp(disposedValue, udpSocketUpdates, port);
                Receive(udpSocketUpdates);

            }
        }

        /// <summary>
        /// Same loop for events on port + 1. Both threads write latestData and LastDataReceived.
        /// </summary>
        private void FetchEventsData()
        {

            while (!disposedValue)
            {
                udpSocketEvents = InitUdp(disposedValue, udpSocketEvents, port + 1 );
                Receive(udpSocketEvents);
            }
        }




        /// <summary>
        /// Starts each thread only if its field is null. Both are background threads, so they do
        /// not keep the process alive.
        /// </summary>
        private void StartListening()
        {
            if (updatesCaptureThread == null)
            {
                updatesCaptureThread = new Thread(new ThreadStart(FetchUpdatesData));
                updatesCaptureThread.IsBackground = true;
                updatesCaptureThread.Start();
            }

            if (eventsCaptureThread == null)
            {
                eventsCaptureThread = new Thread(new ThreadStart(FetchEventsData));
                eventsCaptureThread.IsBackground = true;
                eventsCaptureThread.Start();
            }
        }


        /// <summary>
        /// Set by Dispose and read by both thread loops and InitUdp to stop further work.
        /// </summary>
        private bool disposedValue;
        // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Set before closing the sockets so the loops stop rebinding once Receive
                // unblocks.
                disposedValue = true;
                if (disposing)
                {
                    updatesCaptureThread = null;
                    eventsCaptureThread = null;
                    try
                    {
                        udpSocketEvents?.Close();
                        udpSocketEvents?.Dispose();
                        udpSocketEvents = null;
                    }
                    catch { }
                    try
                    {
                        udpSocketUpdates?.Close();
                        udpSocketUpdates?.Dispose();
                        udpSocketUpdates = null;
                    }
                    catch { }

                }
            }
            disposedValue = true;
        }


        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);

        }
    }
}
