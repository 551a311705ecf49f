/*
 * Keeps a background TCP session to a telemetry server on localhost. It sends a fixed request over
 * and over and decodes each 86-byte reply into the latest packet, which it exposes through
 * LastData. The constructor starts Poll, which calls CreateClient every second; CreateClient makes
 * at most one connection attempt per five seconds. Once connected, Poll loops through request,
 * read, Decode and ToPacket until Exit is set or an error occurs. Any failure goes to Stop, which
 * drops the socket and clears Connected so the outer loop reconnects. Dispose only raises Exit,
 * and the loops see it between iterations.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace NoLimits2Reader
{
    public class NoLimits2Client : IDisposable
    {
        /// <summary>
        /// Written by the polling task and read by other threads. It is replaced as a whole packet,
        /// and only when a newer frame of the accepted message type arrives.
        /// </summary>
        public GetTelemetryPacket LastData { get; internal set; }
        public bool Connected { get; internal set; }
        public bool Exit { get; private set; }
        private int tcpPort;

        private TcpClient client;
        /// <summary>
        /// Time of the last connection attempt. It starts at DateTime.MinValue, so the first
        /// attempt is never throttled.
        /// </summary>
        private DateTime lastAttempt;
        /// <summary>
        /// Measures time since construction and stamps each stored packet's ReceivedAt.
        /// </summary>
        private Stopwatch stopWatch;

        public NoLimits2Client(int TCPPort = 15151)
        {
            tcpPort = TCPPort;

            PollTelemetry();

            this.stopWatch = new Stopwatch();
            stopWatch.Start();
        }
        /// <summary>
        /// Copies a structure's marshalled bytes into a new array through a temporary unmanaged
        /// buffer, which is freed before returning.
        /// </summary>
        private byte[] getBytes<T>(T str)
        {
            int size = Marshal.SizeOf(str);
            byte[] arr = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(str, ptr, true);
            Marshal.Copy(ptr, arr, 0, size);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }
        public void PollTelemetry()
        {
            // Starts Poll in the background and returns at once; the task is not kept, so callers
            // cannot await it.
            var task = Task.Factory.StartNew(Poll, TaskCreationOptions.LongRunning);
        }


        private async Task Poll()
        {
            try
            {
                // The outer loop keeps running after failures, so a dropped or refused connection
                // is retried until Exit is set.
                while (!Exit)
                {
                    // One-second pause between rounds. Together with CreateClient's five-second
                    // throttle, an unreachable server gets a connection attempt about every five
                    // seconds.
                    await Task.Delay(1000);

                    try
                    {
                        CreateClient();


                        if (client?.Connected ?? false)
                        {
                            Connected = true;
                            // Stays true until the first accepted packet, so the frame check below
                            // cannot reject the first packet of a new session against data from an
                            // earlier one.
                            bool newConnection = true;
                            while (!Exit)
                            {
                                // The same fixed request is sent before every read, and one reply
                                // is read per request.
                                var units = Encoding.ASCII.GetBytes("N\0\u00051111\0\0L");
                                var networkStream = client.GetStream();
                                networkStream.Write(units, 0, units.Length);


                                byte[] _rawData = new byte[86];
                                int _read = 0;
                                // TCP may deliver the reply in pieces, so reading continues until
                                // all 86 bytes, the packed size of GetTelemetryPacketInternal,
                                // have arrived.
                                while (_read < 86)
                                {
                                    int n = networkStream.Read(_rawData, _read, 86 - _read);
                                    // A count of zero or less means the stream closed. Throwing
                                    // sends control to the catch, which calls Stop and lets the
                                    // outer loop reconnect.
                                    if (n <= 0)
                                        throw new SocketException();
                                    _read += n;
                                }

                                var data = Decode(_rawData);

                                // Replies of any other message type are dropped, and the next
                                // request is sent.
                                if (data.MessageTypeID != 6)
                                    continue;

                                // to avoid race conditions we use a frame counter to verify this is a newer game data
                                if (!newConnection && data.CurrentRenderedFrameNumber <= LastData.CurrentRenderedFrameNumber && data.CurrentRenderedFrameNumber != 0)
                                    continue;


                                // Example of the frame check: if the last stored frame is 500, a
                                // reply of frame 499 or 500 is skipped, 501 is stored, and frame 0
                                // is always stored.
                                LastData = ToPacket(data);
                                newConnection = false;
                            }
                        }
                    }
                    catch
                    {
                        // A failure inside a session closes the socket but keeps the outer loop
                        // running, so the next round reconnects.
                        Stop();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs once Poll ends, whether through Exit or through an exception leaving the
                // outer loop.
                Stop();
            }
        }

        /// <summary>
        /// Copies every field of the decoded wire struct and adds ReceivedAt, the stopwatch time at
        /// which this packet was stored.
        /// </summary>
        private GetTelemetryPacket ToPacket(GetTelemetryPacketInternal incomingPacket)
        {
            return new GetTelemetryPacket()
            {
                Start = incomingPacket.Start,
                MessageTypeID = incomingPacket.MessageTypeID,
                RequestID = incomingPacket.RequestID,
                Datasize = incomingPacket.Datasize,
                StateFlags = incomingPacket.StateFlags,
                CurrentRenderedFrameNumber = incomingPacket.CurrentRenderedFrameNumber,
                ViewMode = incomingPacket.ViewMode,
                CurrentCoaster = incomingPacket.CurrentCoaster,
                SoasterStyleId = incomingPacket.SoasterStyleId,
                CurrentTrain = incomingPacket.CurrentTrain,
                CurrentCar = incomingPacket.CurrentCar,
                CurrentSeat = incomingPacket.CurrentSeat,
                Speed = incomingPacket.Speed,
                PositionX = incomingPacket.PositionX,
                PositionY = incomingPacket.PositionY,
                PositionZ = incomingPacket.PositionZ,
                RotationQuaternionX = incomingPacket.RotationQuaternionX,
                RotationQuaternionY = incomingPacket.RotationQuaternionY,
                RotationQuaternionZ = incomingPacket.RotationQuaternionZ,
                RotationQuaternionW = incomingPacket.RotationQuaternionW,
                GForceX = incomingPacket.GForceX,
                GForceY = incomingPacket.GForceY,
                GForceZ = incomingPacket.GForceZ,
                End = incomingPacket.End,
                ReceivedAt = stopWatch.Elapsed,
            };
        }

        /// <summary>
        /// Turns an 86-byte reply into the wire structure. The bytes are swapped in place first, so
        /// the caller's buffer is changed.
        /// </summary>
        private static GetTelemetryPacketInternal Decode(byte[] incoming)
        {
            RespectEndianness(typeof(GetTelemetryPacketInternal), incoming);

            // Pinning stops the garbage collector from moving the array while PtrToStructure reads
            // from its address.
            GCHandle handle = GCHandle.Alloc(incoming, GCHandleType.Pinned);
            GetTelemetryPacketInternal structure = (GetTelemetryPacketInternal)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(GetTelemetryPacketInternal));
            handle.Free();
            return structure;
        }

        private void CreateClient()
        {
            // Nothing is done while a connected client exists.
            if (client == null || !client.Connected)
            {
                try
                {
                    // Throttle: returns without trying if the previous attempt was under five
                    // seconds ago. For example, an attempt at 10.0 s blocks retries until 15.0 s.
                    if ((DateTime.Now - lastAttempt).TotalSeconds < 5)
                        return;

                    lastAttempt = DateTime.Now;
                    client = new TcpClient();
                    // NoDelay turns off Nagle batching, so each small request is sent at once.
                    client.NoDelay = true;
                    // Connect blocks until the local server accepts or refuses; a refusal throws
                    // and lands in the catch.
                    client.Connect("127.0.0.1", tcpPort);
                }
                catch
                {
                    Stop();
                }
            }
        }

        /// <summary>
        /// Reverses the bytes of each public field at its marshalled offset, so multi-byte values
        /// arriving in the opposite byte order read correctly. One-byte fields such as Start and
        /// End are unaffected. For example, RequestID occupies offsets 3 to 6, and those four bytes
        /// are swapped end to end.
        /// </summary>
        private static void RespectEndianness(Type type, byte[] data)
        {
            foreach (var f in type.GetFields())
            {
                var o = Marshal.OffsetOf(type, f.Name).ToInt32();
                Array.Reverse(data, o, Marshal.SizeOf(f.FieldType));
            }
        }
        /// <summary>
        /// Called from several failure paths, so it tolerates a null client and swallows any
        /// exception from closing. It does not set Exit, so polling continues.
        /// </summary>
        internal void Stop()
        {
            try
            {

                Connected = false;
                if (client != null)
                {
                    client.Close();
                    client.Dispose();
                    client = null;
                }
            }
            catch { }
        }


        /// <summary>
        /// Only signals the polling loops to stop; Stop closes the socket when Poll finishes.
        /// </summary>
        public void Dispose()
        {
            this.Exit = true;
        }
    }
}
