/*
 * Receives telemetry datagrams on one UDP port on a background thread and keeps the last accepted
 * packet as a T. The constructor opens the socket and starts the thread. Each pass forwards the
 * raw bytes, lets OnAcceptBytes veto them, converts them with the subclass's Convert, and lets
 * OnAccept veto or alter the result before storing it with a timestamp. IsRunning and IsPaused are
 * judged only from that timestamp, and Dispose sets a flag that ends the loop, then stops the
 * thread and closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameReaderCommon.UDP
{
    public abstract class UDPTelemetryReaderBase<T> : IUDPForward, IUDPStatus, IDisposable
    {
        private T latestData = default(T);
        private Thread telemCaptureThread = null;
        private ISHUdpClient udpSocket = null;
        private bool disposedValue = false;
        private int port;
        private UDPFordarder forwarder = new UDPFordarder();
        private IPEndPoint senderIP = new IPEndPoint(IPAddress.Any, 0);

        /// <summary>
        /// Called on the capture thread for each datagram that passes OnAcceptBytes; the loop
        /// catches any exception thrown here and resets LatestDataReceived.
        /// </summary>
        abstract public T Convert(byte[] data);

        public List<IPEndPoint> UDPForwardTargets
        {
            get => forwarder.ForwardTargets;
            set => forwarder.ForwardTargets = value;
        }

        public int UdpPort => port;

        /// <summary>
        /// Any exception is swallowed, so construction never fails; if the socket could not be
        /// opened, the capture loop keeps retrying InitUdp.
        /// </summary>
        public UDPTelemetryReaderBase(int port)
        {
            try
            {
                this.port = port;
                InitUdp(port);
                StartListening();
            }

            catch
            {

            }
        }

        private void InitUdp(int port)
        {
            try
            {
                // Does nothing once a socket exists or after disposal, so the loop can call it on
                // every pass; a failed open leaves udpSocket null for the next try.
                if (udpSocket == null && !disposedValue)
                {
                    udpSocket = CreateClient(port);
                }
            }
            catch
            {
                udpSocket = null;
            }
        }

        /// <summary>
        /// Opens the port; a reader may share it with other readers of this process.
        /// </summary>
        protected virtual ISHUdpClient CreateClient(int port) => new SHUdpClient(port);

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// With the defaults, 5 s since the last packet gives IsRunning true and IsPaused true,
        /// while 12 s gives IsRunning false; before any packet LatestDataReceived is
        /// DateTime.MinValue, so the game reads as gone.
        /// </summary>
        public bool IsRunning => (DateTime.Now - LatestDataReceived).TotalSeconds < DisconnectTimeoutSeconds;

        public bool IsPaused => (DateTime.Now - LatestDataReceived).TotalSeconds > PauseDelaySeconds;

        /// <summary>
        /// Seconds without a packet after which the game counts as gone (IsRunning false).
        /// </summary>
        public virtual int DisconnectTimeoutSeconds => 10;

        /// <summary>
        /// Seconds without a packet after which the game counts as paused.
        /// </summary>
        public virtual double PauseDelaySeconds => 2;

        /// <summary>
        /// Raised for each received datagram before it is converted; a handler may refuse it.
        /// </summary>
        public event AcceptBytesEventHandler OnAcceptBytes;

        /// <summary>
        /// Raised for each converted datagram before it becomes LatestData; a handler may refuse it.
        /// </summary>
        public event AcceptEventHandler<T> OnAccept;

        public DateTime LatestDataReceived { get; private set; }

        public T LatestData
        {
            get => latestData;
            set
            {
                latestData = value; // this will be a copy of value
            }
        }

        private void FetchData()
        {
            while (!disposedValue)
            {
                InitUdp(port);
                if (udpSocket != null)
                {
                    try
                    {
                        var remoteIP = new IPEndPoint(IPAddress.Any, port);
                        var data = udpSocket.Receive(ref remoteIP);

                        // Forwarding happens before either accept check, so targets get every
                        // received datagram, including ones later refused or failing conversion.
                        forwarder.Forward(data);
                        // When Accept is false after the handlers, the datagram is dropped and
                        // LatestData and its timestamp stay unchanged.
                        var accept = new AcceptEventArgs();
                        OnAcceptBytes?.Invoke(this, data, accept);
                        if (!accept.Accept)
                        {
                            continue;
                        }
                        var result = Convert(data);
                        var acceptData = new AcceptEventArgs();
                        // result is passed by ref, so a handler can replace the converted value
                        // before it is stored.
                        OnAccept?.Invoke(this, ref result, acceptData);
                        if (!acceptData.Accept)
                        {
                            continue;
                        }
                        LatestDataReceived = DateTime.Now;
                        LatestData = result;
                    }

                    // something bad happened, don't crash SimHub
                    catch (Exception)
                    {
                        // A failure in receive, the handlers or Convert sets the timestamp to
                        // MinValue, so IsRunning turns false at once until the next accepted
                        // packet.
                        LatestDataReceived = DateTime.MinValue;
                    }
                }
                else
                {
                    // Without a socket, waits 10 ms before retrying to open the port rather than
                    // spinning.
                    Thread.Sleep(10);
                }
            }
        }

        private void StartListening()
        {
            if (telemCaptureThread == null)
            {
                telemCaptureThread = new Thread(FetchData);
                telemCaptureThread.IsBackground = true;
                telemCaptureThread.Start();
            }
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Setting the flag first makes the capture loop and InitUdp stop before the thread
                // and socket are torn down.
                disposedValue = true;
                if (disposing)
                {
                    if (telemCaptureThread != null)
                    {
                        telemCaptureThread.Abort();
                        telemCaptureThread = null;
                    }

                    if (udpSocket != null)
                    {
                        try
                        {
                            udpSocket.Close();
                        }
                        catch
                        {

                        }
                        udpSocket = null;
                    }
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
