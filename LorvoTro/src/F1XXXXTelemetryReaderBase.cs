/*
 * Receives game telemetry over UDP and hands each datagram to a subclass decoder. The constructor
 * binds a socket and starts one background thread, whose loop keeps retrying the bind, blocks on a
 * receive, parses the packet header, calls the abstract FetchData, and re-sends the raw bytes to
 * any forward targets. A true result from FetchData stamps LastDataReceived, which IsRunning
 * checks. Any failure while receiving or decoding replaces LatestData with an empty container.
 * Dispose sets the flag the loop checks and closes the socket.
 */
using GameReaderCommon;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace LorvoTro
{
    /// <summary>
    /// The event string code lives on the base type so callers can read it without knowing the
    /// header or payload types added by the generic subclasses.
    /// </summary>
    public class EventData
    {
        #region Internal Values
        public string m_eventStringCode;

        #endregion
    }

    public class EventData<TPacketHeader> : EventData
    {
        public TPacketHeader Header;
    }

    public class EventData<T, TPacketHeader> : EventData<TPacketHeader>
    {
        public T Data;
    }

    public abstract class F1XXXXTelemetryReaderBase<TTelemetryContainer, TPacketHeader> : System.IDisposable where TTelemetryContainer : ICMFIXXXTelemetryContainer
    {
        protected Thread telemCaptureThread;
        protected UdpClient udpSocket;
        protected bool disposedValue;
        public int port;
        /// <summary>
        /// Implementations decode one datagram into LatestData and return true only when it counted
        /// as usable data; the header is already parsed from the start of the same bytes.
        /// </summary>
        protected abstract bool FetchData(byte[] receiveBytes, TPacketHeader header);
        protected UDPFordarder forwarder = new UDPFordarder();
        private UDPChecker checker = new UDPChecker();


        /// <summary>
        /// Created through Activator, so TTelemetryContainer needs a public parameterless
        /// constructor; ResetLatestData swaps in a fresh instance rather than clearing this one.
        /// </summary>
        public TTelemetryContainer LatestData {
            get; set;
        } = (TTelemetryContainer)System.Activator.CreateInstance(typeof(TTelemetryContainer));
        /// <summary>
        /// Receive overwrites this with the source endpoint of each datagram.
        /// </summary>
        protected IPEndPoint senderIP = new IPEndPoint(IPAddress.Any, 0);

        #region Constructor & Destructor Methods
        /// <summary>
        /// Exceptions are swallowed here; if the bind fails, InitUdp leaves the socket null and the
        /// listening loop retries every second.
        /// </summary>
        public F1XXXXTelemetryReaderBase(int port = 20777)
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
        #endregion        
        

        #region DataFetch Methods
        /// <summary>
        /// The payload starts after the header's marshalled size plus 4 more bytes, e.g. a 24-byte
        /// header puts it at byte 28; Header and m_eventStringCode are not filled in here.
        /// </summary>
        protected static EventData<TPacketHeader> ConvertEventData<T>(byte[] receiveBytes)
        {
            return new EventData<T, TPacketHeader>()
            {
                Data = PacketUtilities.ConvertToPacket<T>(receiveBytes.Skip(Marshal.SizeOf(typeof(TPacketHeader)) + 4).ToArray())
            };
        }

        public List<IPEndPoint> UDPForwardTargets
        {
            get { return this.forwarder.ForwardTargets; }
            set { this.forwarder.ForwardTargets = value; }
        }

        #endregion

        #region IDisposable Support
        protected void InitUdp(int port)
        {
            try
            {
                // The loop calls this on every pass, so it does nothing once a socket exists or
                // after disposal, and it skips binding while the checker reports the port as busy.
                if (udpSocket == null && disposedValue == false && checker.IsBusy(port) == false)
                {
                    udpSocket = new UdpClient();
                    // Address reuse is enabled before Bind so other listeners can share the same
                    // port.
                    udpSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    this.udpSocket.ExclusiveAddressUse = false;
                    IPEndPoint localEp = new IPEndPoint(IPAddress.Any, port);
                    udpSocket.Client.Bind(localEp);
                }
            }
            catch
            {
                // Any bind failure leaves the socket null, sending the loop into its one-second
                // retry wait.
                udpSocket = null;
            }
        }


        public bool IsRunning
        {
            get
            {
                // Requires both a complete container and a successful FetchData within the last 30
                // seconds.
                return this.LatestData.IsComplete() && (System.DateTime.Now - this.LastDataReceived).TotalSeconds < 30;
            }
        }
        protected void StartListening()
        {
            // Only one capture thread is ever started; as a background thread it does not keep the
            // process alive.
            if (telemCaptureThread == null)
            {
                this.telemCaptureThread = new System.Threading.Thread(this.FetchDataInternal);
                this.telemCaptureThread.IsBackground = true;
                this.telemCaptureThread.Start();
            }
        }

        public System.DateTime LastDataReceived { get; protected set; }
        uint LastButtonStatus { get; set; }
        System.DateTime LastButtonStatusReceived { get; set; }


        protected void SetLastButtonStatus(uint buttonStatus)
        {
            this.LastButtonStatus = buttonStatus;
            this.LastButtonStatusReceived = System.DateTime.Now;
        }

        public uint GetLastButtonStatus()
        {
            // A button status older than 1000 ms is treated as no buttons pressed, so 0 is
            // returned.
            if ((System.DateTime.Now - this.LastButtonStatusReceived).TotalMilliseconds < 1000)
                return this.LastButtonStatus;
            else return 0;
        }

        #region DataFetch Methods
        /// <summary>
        /// 0 gives "N"; any other non-reverse value is returned as its decimal text, e.g. 3 gives
        /// "3".
        /// </summary>
        public string GetGear(int gear, bool isF1)
        {
            // -1 and 10 both mean reverse
            if (gear == 0) return "N";
            if (gear == -1 || gear == 10) return "R";
            return gear.ToString();
        }
        #endregion

        private void FetchDataInternal()
        {
            while (disposedValue == false)
            {
                InitUdp(port);
                if (udpSocket != null)
                {
                    try
                    {
                        // A timeout of 0 makes Receive block until a datagram arrives or the
                        // socket is closed.
                        udpSocket.Client.ReceiveTimeout = 0;
                        var receiveBytes = udpSocket.Receive(ref senderIP);
                        var header = PacketUtilities.ConvertToPacket<TPacketHeader>(receiveBytes);
                        // Forwarding still happens when FetchData returns false, but it is skipped
                        // if decoding throws.
                        if (this.FetchData(receiveBytes, header))
                            LastDataReceived = System.DateTime.Now;
                        forwarder.Forward(receiveBytes);
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        break;
                    }
                    catch (System.Exception)
                    {
                        // After any other error, such as a short packet or a socket closed by
                        // Dispose, the container is reset and the loop re-checks disposedValue.
                        ResetLatestData();
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        protected void ResetLatestData()
        {
            this.LatestData = (TTelemetryContainer)System.Activator.CreateInstance(typeof(TTelemetryContainer));
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                // The flag is set before the socket is closed so the loop sees it once the closed
                // socket makes the blocked Receive throw; the thread reference is only dropped,
                // not waited on.
                this.disposedValue = true;
                if (disposing)
                {

                    if (this.telemCaptureThread != null)
                    {
                        this.telemCaptureThread = null;
                    }

                    if (this.udpSocket != null)
                    {
                        try { this.udpSocket.Close(); } catch { };
                        this.udpSocket = null;
                    }
                }
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion        

    }
}
