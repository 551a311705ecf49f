/*
 * Drives a YawVR motion platform. On start it finds the device on the network, opens a TCP control
 * channel and a UDP socket, and then sends pitch, roll and yaw over UDP on every update. A
 * background thread reads tracker angles and battery from UDP replies into the shared YawVRStatus,
 * unwraps yaw into a continuous angle and queues one frame per packet. A second thread drains that
 * queue into a named memory-mapped file while the OpenXR tracker setting is on. Stop sends stop
 * and exit messages, disposes the sockets and timer, then ends the writer thread.
 */
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Outputs.YawVR.UI;
using SimHub.Plugins.Motion.Setup.Review;
using System;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Text;
using System.IO.MemoryMappedFiles;
using System.Threading.Tasks;
using System.Diagnostics.Eventing.Reader;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    public class YawVROutput : MotionOutputBase<YawVROutputSettings>
    {
        /// <summary>
        /// The temperature properties below raise a change notification only when the value
        /// actually changes. Within this class only UpdateUIData writes them.
        /// </summary>
        public double YawTemp
        {
            get => dfb;
            private set
            {
                if (dfb == value)
                {
                    return;
                }

                dfb = value;
                FirePropertyChanged(nameof(YawTemp));
            }
        }
        public double MaxTemp
        {
            get => dfc;
            private set
            {
                if (dfc == value)
                {
                    return;
                }

                dfc = value;
                FirePropertyChanged(nameof(MaxTemp));
            }
        }
        public double RollTemp
        {
            get => dfd;
            private set
            {
                if (dfd == value)
                {
                    return;
                }

                dfd = value;
                FirePropertyChanged(nameof(RollTemp));
            }
        }
        public double PitchTemp
        {
            get => dfe;
            private set
            {
                if (dfe == value)
                {
                    return;
                }

                dfe = value;
                FirePropertyChanged(nameof(PitchTemp));
            }
        }
        /// <summary>
        /// Replaced with a fresh instance on each start. The UDP receive loop writes tracker values
        /// into it, it is passed to the TCP receive thread, and UpdateUIData reads its temps.
        /// </summary>
        public YawVRStatus YawVRStatus
        {
            get => dff;
            private set
            {
                if (Equals(dff, value))
                {
                    return;
                }

                dff = value;
                FirePropertyChanged(nameof(YawVRStatus));
            }
        }
        public override string Name => "Yaw VR";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandYawVR.png";
        /// <summary>
        /// A new settings control is built on each read and bound to this output.
        /// </summary>
        public override Control SettingsControl => new YawVROutputSettingsUI { YawVROutput = this };

        /// <summary>
        /// Assigned in StartInternal and cleared by DisposeStreams or by a failed start. A null
        /// value means no TCP channel is open.
        /// </summary>
        private TcpClient TcpClient
        {
            get => dfg;
            set
            {
                if (Equals(dfg, value))
                {
                    return;
                }

                dfg = value;
                FirePropertyChanged(nameof(TcpClient));
            }
        }

        private NetworkStream TcpStream
        {
            get => dfh;
            set
            {
                if (Equals(dfh, value))
                {
                    return;
                }

                dfh = value;
                FirePropertyChanged(nameof(TcpStream));
            }
        }

        private AutoResetEvent CurrentPositionReceived = new AutoResetEvent(false);

        private double dfb;

        private double dfc;

        private double dfd;

        private double dfe;

        private YawVRStatus dff = new YawVRStatus();

        private TcpClient dfg;

        private NetworkStream dfh;

        /// <summary>
        /// Registers the controller connection as a required review item.
        /// </summary>
        public YawVROutput()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
        }

        /// <summary>
        /// No serial ports are reserved because the platform is reached over the network.
        /// </summary>
        public override IEnumerable<string> GetReservedSerialPorts()
        {
            return Enumerable.Empty<string>();
        }

        public override void StopInternal()
        {
            // Stop and exit are sent only on a connected channel. Any send error is swallowed
            // because the sockets are disposed right after anyway.
            try
            {
                if (TcpStream != null)
                {
                    if (TcpClient?.Connected ?? false)
                    {
                        YawVRTCPPRotocol.SendStop(TcpStream);
                        YawVRTCPPRotocol.SendExit(TcpStream);
                    }
                }
            }
            catch
            {
                // Ignored.
                // Nothing to do anyway we are closing.
            }

            // The 100 ms wait gives the stop and exit messages time to leave before the sockets
            // close.
            Thread.Sleep(100); // let packet go out.
            DisposeStreams();
            // The writer thread is stopped last, after the UDP receive loop has lost its socket.
            StopMMFThread();
        }

        /// <summary>
        /// Disposing the UDP client makes a blocked Receive in ReceiveUDPData throw. Its inner
        /// catch continues, the loop then sees udpclient is null, and the thread ends. Nulling the
        /// TCP fields makes CheckTCPOpen treat the channel as absent rather than lost.
        /// </summary>
        private void DisposeStreams()
        {
            udpclient?.Dispose();
            udpclient = null;
            TcpClient?.Dispose();
            TcpClient = null;
            TcpStream?.Dispose();
            TcpStream = null;

            requestTimer?.Dispose();
            requestTimer = null;
        }

        /// <summary>
        /// Only a missing target IP is reported here.
        /// </summary>
        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            if (Settings.TargetIPAddress == null)
            {
                yield return "Yaw VR IP is not set";
            }
        }

        /// <summary>
        /// CheckTCPOpen runs outside the try, so a lost TCP channel reaches the caller as an
        /// exception. A failed UDP send goes to ProcessCommunicationError instead.
        /// </summary>
        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            // Prevent losing connection. Report 0 motion.
            CheckTCPOpen();

            try
            {
                YawVRUDPProtocol.SendPosition(udpclient, 0, 0, 0, YawVRStatus);
            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
            }
        }

        /// <summary>
        /// Throws only when a client exists and reports itself disconnected. With a null TcpClient,
        /// null == false evaluates to false, so nothing is thrown.
        /// </summary>
        public void CheckTCPOpen()
        {
            if (TcpClient?.Connected == false)
            {
                throw new Exception("YAW VR TCP Channel has been lost, please check network");
            }
        }

        /// <summary>
        /// Bound to a local port in StartInternal and passed to the check-in message. The UDP
        /// receive thread reads it in a loop until it is set to null.
        /// </summary>
        private UdpClient udpclient;
        private Thread receiveThread;
        private Thread tcpReceiveThread;
        private System.Timers.Timer requestTimer;

        /// <summary>
        /// The order matters here. A writer thread left from an earlier run is stopped first, the
        /// status object is replaced, and the UDP socket and its receive thread are ready before
        /// the device is pinged and checked in.
        /// </summary>
        protected override void StartInternal()
        {
            StopMMFThread();
            YawVRStatus = new YawVRStatus();

            udpclient = new UdpClient();
            // Address reuse together with port 0 lets the OS pick a free local port that other
            // sockets can also bind.
            udpclient.ExclusiveAddressUse = false;
            udpclient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpclient.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
            receiveThread = new Thread(ReceiveUDPData);
            receiveThread.Start();
            CurrentPositionReceived.Reset();

            // Blocks until the network probe finishes. A null result means no device answered.
            var systemId = PingDevice();

            if (systemId != null)
            {
                YawVRStatus.YawDevice = systemId;

                // A platform already in a game is marked as a failure, and no TCP connection is
                // opened.
                if (systemId.InGame)
                {
                    ConnectionState = OutputConnectionState.Failure;
                    LastErrorMessage = "YawVR platform is already busy";
                }
                else
                {
                    try
                    {
                        TcpClient = new TcpClient();
                        // Linger enabled with a zero timeout makes Dispose reset the connection at
                        // once instead of waiting for unsent data.
                        TcpClient.LingerState = new LingerOption(true, 0);

                        // The configured IP wins, and the scanned device's address is the
                        // fallback. Every connection uses port 50020.
                        TcpClient.Connect(Settings.TargetIPAddress ?? YawVRStatus.YawDevice.IPAddress, 50020);

                        TcpStream = TcpClient.GetStream();

                        // Replies on the TCP channel are read on their own thread, which is given
                        // the current status object, client and stream.
                        tcpReceiveThread = new Thread(()=>
                        {
                            YawVRTCPPRotocol.ReceiveTCPData(YawVRStatus,TcpClient, TcpStream);
                        });
                        tcpReceiveThread.Start();
                        // Once enabled, the timer sends a state request every 1000 ms on a
                        // thread-pool thread.
                        requestTimer = new System.Timers.Timer();
                        requestTimer.Elapsed += new ElapsedEventHandler((_,__)=>
                        {
                            YawVRTCPPRotocol.SendStateRequest(TcpClient);
                        });
                        requestTimer.Interval = 1000;
                        // The handshake runs in this order: check-in with the UDP socket, system
                        // info, start of the periodic state requests, simulator parameters, then
                        // start, with 500 ms pauses between steps.
                        YawVRTCPPRotocol.SendCheckInMessage(TcpStream, udpclient, "SimHub");
                        Thread.Sleep(500);
                        YawVRTCPPRotocol.GetSystemInfo(TcpClient);
                        requestTimer.Enabled = true;
                        Thread.Sleep(500);
                        YawVRTCPPRotocol.GetSimulatorParams(YawVRStatus,TcpStream);
                        Thread.Sleep(500);
                        YawVRTCPPRotocol.SendStart(TcpStream);
                    }
                    catch (Exception ex)
                    {
                        // Any handshake failure tears down the TCP side and the timer and returns
                        // early. No UDP position is sent and the writer thread is not started.
                        TcpClient?.Dispose();
                        TcpStream?.Dispose();
                        requestTimer?.Dispose();
                        TcpClient = null;
                        TcpStream = null;
                        requestTimer = null;
                        ConnectionState = OutputConnectionState.Failure;

                        LastErrorMessage = "YawVR platform error "+ex.ToString();
                        return;
                    }

                    ConnectionState = OutputConnectionState.Connected;
                }
            }
            else
            {
                LastErrorMessage = "YawVR platform did not reply";
                ConnectionState = OutputConnectionState.Failure;
                return;
            }

            // A zero pose is sent first. The writer thread is then started and given one frame
            // built from the current tracker values.
            YawVRUDPProtocol.SendPosition(udpclient, 0, 0, 0, YawVRStatus);

            StartMMFThread();
            MMFWrite();

            // Blocks for one refresh period (5 ms) before returning.
            Thread.Sleep(RefreshRateMs);
        }

        /// <summary>
        /// Task.Run followed by Wait runs the async scan on a pool thread, so its awaits do not
        /// need the calling thread, which blocks until the scan ends. With no IP set, the whole
        /// network is scanned, the first device is kept, and its address (null if none) is stored
        /// in Settings. With an IP set, only that address is probed.
        /// </summary>
        private YawDevice PingDevice()
        {
            YawDevice systemId = null;

            Task.Run(async () =>
            {
                if (Settings.TargetIPAddress == null)
                {
                    using (var yawVRPing = new YawVRPing())
                    {
                        systemId = (await yawVRPing.Scan())?.FirstOrDefault();
                        Settings.TargetIPAddress = systemId?.IPAddress;
                    }
                }
                else
                {
                    using (var yawVRPing = new YawVRPing())
                    {
                        systemId = (await yawVRPing.ScanIP(Settings.TargetIPAddress))?.FirstOrDefault();
                    }
                }
            }).Wait();

            return systemId;
        }

        /// <summary>
        /// 5 ms per update, which is about 200 updates per second.
        /// </summary>
        public override int RefreshRateMs => 5;

        /// <summary>
        /// Parking and unparking do nothing for this platform.
        /// </summary>
        protected override void Park(YawVROutputSettings settings)
        {
        }

        protected override void Unpark(CompositeGeometryResult geometryResult, YawVROutputSettings settings)
        {
        }

        /// <summary>
        /// Runs on its own thread until udpclient becomes null. The inner catch skips a failed or
        /// malformed packet, and the outer catch ends the thread quietly.
        /// </summary>
        private void ReceiveUDPData()
        {

            try
            {
                while (udpclient != null)
                {
                    try
                    {
                        IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 0);
                        // Receive blocks, then overwrites remoteEndPoint with the sender's
                        // address.
                        byte[] data = udpclient.Receive(ref remoteEndPoint);

                        string message = System.Text.Encoding.ASCII.GetString(data);

                        // Matches pairs such as Y[12.5], SP[-3.0] or U[80.1]: an optional S, one
                        // of the letters Y, P, R or U, then a bracketed number that must have a
                        // decimal part. Packets with fewer than three matches are ignored.
                        MatchCollection matches = Regex.Matches(message, @"(?:S?([YPR]|U))\[(-?[0-9]+(?:\.[0-9]+))\]");

                        if (matches.Count >= 3)
                        {
                            foreach (Match m in matches)
                            {
                                if (m.Groups.Count >= 2)
                                {
                                    switch (m.Groups[1].Value)
                                    {
                                        case "Y":
                                            {
                                                float value;
                                                // If parsing fails, value is left at 0 and 0 is
                                                // stored.
                                                float.TryParse(m.Groups[2].Value, out value);

                                                // TrackerYaw holds the angle folded around ±180.
                                                // TrackerYawContinuous first holds the raw value,
                                                // for the unwrap below.
                                                YawVRStatus.TrackerYaw = GeometryHelpers.NormalizeAngleTo180(value);

                                                YawVRStatus.TrackerYawContinuous = value;
                                            }
                                            break;
                                        case "P":
                                            {
                                                float value;
                                                float.TryParse(m.Groups[2].Value, out value);
                                                YawVRStatus.TrackerPitch = value;
                                            }
                                            break;
                                        case "R":
                                            {
                                                float value;
                                                float.TryParse(m.Groups[2].Value, out value);
                                                YawVRStatus.TrackerRoll = value;
                                            }
                                            break;
                                        case "U":
                                            {
                                                float value;
                                                float.TryParse(m.Groups[2].Value, out value);
                                                YawVRStatus.TrackerBattery = value;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }

                            // Unwraps yaw. A jump of more than 330 degrees between raw readings
                            // counts as a wrap and shifts YawOffset by 360 in the opposite
                            // direction. Example: previous raw reading 179, new raw reading -179,
                            // difference 358; the sign of 179 - (-179) is +1, so the offset grows
                            // by 360 and continuous yaw becomes 181.
                            var prevContinuous = YawVRStatus.PrevTrackerYawContinuous;
                            if (Math.Abs(prevContinuous - YawVRStatus.TrackerYawContinuous.Value) > 330)
                            {
                                YawVRStatus.YawOffset += (float)Math.Sign(YawVRStatus.PrevTrackerYawContinuous -
                                                                    YawVRStatus.TrackerYawContinuous.Value) * 360;
                            }

                            // The raw reading is stored as the previous value before the offset is
                            // added, so the next comparison is between raw values.
                            YawVRStatus.PrevTrackerYawContinuous = YawVRStatus.TrackerYawContinuous.Value;
                            var offset = YawVRStatus.YawOffset;
                            YawVRStatus.TrackerYawContinuous = YawVRStatus.TrackerYawContinuous + offset;

                            // Each accepted tracker packet queues one frame for the writer thread.
                            MMFWrite();
                        }
                    }
                    catch
                    {
                        // BEhaviour doesn't matter here: Network ignore error.
                        continue;
                    }
                }
            }
            catch
            {
                // Nothing here. Just shutting down.
            }
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, YawVROutputSettings currentSettings)
        {
            CheckTCPOpen();

            try
            {
                var pitch = geometryResult.PrimaryGeometryResult.MotionState.PitchDegrees;
                // Roll and yaw are negated before sending. Pitch is sent unchanged.
                var roll = -geometryResult.PrimaryGeometryResult.MotionState.RollDegrees;
                var yaw = -geometryResult.PrimaryGeometryResult.MotionState.YawDegrees;

                YawVRUDPProtocol.SendPosition(udpclient, pitch, roll, yaw, YawVRStatus);
            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
            }
        }

        /// <summary>
        /// Temperatures are shown only while connected and only when exactly three values are
        /// present, in the order roll, pitch, yaw. MaxTemp is the highest of the three. In every
        /// other case all four read 0.
        /// </summary>
        public override void UpdateUIData()
        {
            if (ConnectionState == OutputConnectionState.Connected && YawVRStatus?.temps?.Length == 3)
            {
                RollTemp = YawVRStatus.temps[0];
                PitchTemp = YawVRStatus.temps[1];
                YawTemp = YawVRStatus.temps[2];
                MaxTemp = YawVRStatus.temps.Max();
            }
            else
            {
                RollTemp = 0;
                PitchTemp = 0;
                YawTemp = 0;
                MaxTemp = 0;
            }
        }

        /// <summary>
        /// A new toolbar control, bound to this output, is yielded on each call.
        /// </summary>
        public override IEnumerable<Control> GetHeaderControls()
        {
            yield return new YawVRToolbarStatus { Output = this };
        }


        /// <summary>
        /// Frame written at offset 0 of the shared file: a control flag, a six-degree-of-freedom
        /// flag, two fixed rotation values and the tracker angles. The field order sets the byte
        /// layout that is written.
        /// </summary>
        private struct MMFFormat
        {
            public bool controlFlag;

            public bool sixDof;
            public float rotationHeight;
            public float rotationForwardHead;

            public TrackerData tracker;

        }

        /// <summary>
        /// Builds a frame from the current tracker values, using 0 where a value is missing, and
        /// offers it to the queue without blocking. The frame is dropped when the writer is stopped
        /// (queue is null) or when the queue already holds 16 frames.
        /// </summary>
        private void MMFWrite()
        {
            var mmf = new MMFFormat()
            {
                controlFlag = true,
                sixDof = true,
                rotationHeight = 62.5f,
                rotationForwardHead = 10f,
                tracker = new TrackerData
                    { yaw = (float)(YawVRStatus?.TrackerYawContinuous ?? 0), pitch = (float)(YawVRStatus?.TrackerPitch ?? 0), roll = (float)(YawVRStatus?.TrackerRoll ?? 0) }
            };

            // The volatile field is read once, so a concurrent StopMMFThread that nulls it cannot
            // change the queue between the check and the add.
            var queue = mmfQueue;
            if (queue == null || queue.IsAddingCompleted) return;
            queue.TryAdd(mmf);
        }

        /// <summary>
        /// Bounded to 16 frames. Each StartMMFThread creates a new one, and StopMMFThread sets it
        /// to null.
        /// </summary>
        private volatile BlockingCollection<MMFFormat> mmfQueue;
        private Thread mmfThread;
        private CancellationTokenSource mmfCts;

        private void StartMMFThread()
        {
            mmfCts = new CancellationTokenSource();
            mmfQueue = new BlockingCollection<MMFFormat>(boundedCapacity: 16);

            // A background thread, so it does not keep the process alive. The token is read from
            // mmfCts when the thread starts.
            mmfThread = new Thread(() => MMFThreadLoop(mmfCts.Token))
            {
                IsBackground = true,
                Name = "YawVR MMF Writer"
            };
            mmfThread.Start();
        }

        /// <summary>
        /// Cancels the loop, then waits for it to exit and release the mapped file and mutex before
        /// dropping the queue. With no thread started, only the queue is cleared.
        /// </summary>
        private void StopMMFThread()
        {
            mmfCts?.Cancel();
            mmfThread?.Join();
            mmfQueue = null;
        }

        /// <summary>
        /// How long to wait after a failed allocation or write before the mapped file is opened
        /// again.
        /// </summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The mapped file, view and mutex are held only on this thread. This matters because a
        /// Mutex can be released only by the thread that owns it, and Close is called only from
        /// here. Cancellation during TryTake throws OperationCanceledException, which ends the
        /// loop, and the finally block releases everything.
        /// </summary>
        private void MMFThreadLoop(CancellationToken ct)
        {
            MemoryMappedFile geFileMmf = null;
            MemoryMappedViewAccessor geFileAccessor = null;
            Mutex glMutex = null;

            DateTime notBeforeAllocate = DateTime.MinValue;

            try
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        // Waits at most 100 ms for a frame, so cancellation is noticed even when
                        // no frames arrive.
                        if (!mmfQueue.TryTake(out var mmfFormat, 100, ct))
                            continue;

                        // Turning the setting off releases the file and mutex. Frames are still
                        // taken from the queue and discarded.
                        if (!Settings.EnableOpenXRYawVRFormatTracker)
                        {
                            Close(ref geFileMmf, ref geFileAccessor, ref glMutex);
                            continue;
                        }

                        // After a failure, frames that arrive within the 5 s retry delay are
                        // discarded.
                        if (geFileMmf == null && DateTime.UtcNow < notBeforeAllocate) continue;

                        if (geFileMmf == null)
                        {
                            try
                            {
                                // Opens the named 1024-byte map if it already exists, otherwise
                                // creates it.
                                geFileMmf = MemoryMappedFile.CreateOrOpen("YawVRGEFile", 1024);
                                geFileAccessor = geFileMmf.CreateViewAccessor();
                                // The mutex is requested as initially owned, and Close releases
                                // it.
                                glMutex = new Mutex(true, "YawVRGLMutex", out _);

                                MotionLogging.Current.Info("YawVR tracker MMF allocated");
                            }
                            catch (Exception e)
                            {
                                Logging.Current.Error("Could not start YawVR motion compensation writing " + e);
                                Close(ref geFileMmf, ref geFileAccessor, ref glMutex);
                                notBeforeAllocate = DateTime.UtcNow + RetryDelay;
                                continue;
                            }
                        }

                        try
                        {
                            MMFFormat frame = mmfFormat;
                            // Each frame overwrites offset 0, so the file holds only the latest
                            // frame.
                            geFileAccessor.Write(0, ref frame);
                        }
                        catch
                        {
                            // A write failure drops all handles and waits out the retry delay
                            // before reopening.
                            Close(ref geFileMmf, ref geFileAccessor, ref glMutex);
                            notBeforeAllocate = DateTime.UtcNow + RetryDelay;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            }
            finally
            {
                Close(ref geFileMmf, ref geFileAccessor, ref glMutex);
            }
        }

        /// <summary>
        /// Releases the mutex before disposing it, then disposes the view and the map, each in its
        /// own try so one failure does not stop the rest. The refs are set to null, so the loop
        /// allocates again on a later frame.
        /// </summary>
        private static void Close(ref MemoryMappedFile mmf, ref MemoryMappedViewAccessor accessor, ref Mutex mutex)
        {
            try { mutex?.ReleaseMutex(); } catch { }
            try { mutex?.Dispose(); } catch { }
            try { accessor?.Dispose(); } catch { }
            try { mmf?.Dispose(); } catch { }

            mmf = null;
            accessor = null;
            mutex = null;
        }
    }
}
