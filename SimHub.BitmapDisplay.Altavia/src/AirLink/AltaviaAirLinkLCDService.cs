/*
 * Drives dashboard screens that sit behind a shared WinUSB link. A connection object opens the USB
 * device and serializes all outbound frames under one lock. A background reader splits incoming
 * bytes into frames, keeps a map of online screens keyed by serial number, and raises touch
 * events. A static pool hands out disposable leases on these connections by device path, and
 * discovery merges the online lists of every matching device. The display service claims one
 * screen with a named mutex and keeps its lease. Before each clear, draw, LED send or touch it
 * re-checks that the screen is still online with the same ids, and it buffers touches until
 * PollTouch is called.
 */
using LanleLio;
using Newtonsoft.Json.Linq;
using SimHub.BitmapDisplay.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using TaltaZa.DeviceInformations;

namespace SimHub.BitmapDisplay.Altavia.AirLink
{
    /// <summary>
    /// Construction opens the device at once. If opening fails, the handles keep their default
    /// values, no reader thread starts and Valid is false, so callers check Valid before using the
    /// connection.
    /// </summary>
    public sealed class AltaviaWinUsbConnection : IDisposable
    {
        /// <summary>
        /// Volatile so the reader loop sees the flag that Dispose sets from another thread without
        /// taking a lock.
        /// </summary>
        private volatile bool disposing;
        private Thread receiveThread;
        /// <summary>
        /// Serializes every outbound write, so bitmap, LED and clear frames sent from different
        /// threads never interleave on the pipe.
        /// </summary>
        private object writeLock = new object();
        /// <summary>
        /// Auto-reset event set after each online-list frame. It releases one waiter in
        /// GetOnlineDashList, and a Set with no waiter stays signaled for the next wait.
        /// </summary>
        private AutoResetEvent discoveryCompleted = new AutoResetEvent(false);
        /// <summary>
        /// Holds received bytes that have not yet been consumed as complete frames. Only the reader
        /// thread touches it.
        /// </summary>
        private MemoryStream AirLinkRecvBuffer = new MemoryStream();
        private readonly object OnlineDashMapLock = new object();
        /// <summary>
        /// Keyed by screen serial number and reconciled against each online-list frame, guarded by
        /// OnlineDashMapLock.
        /// </summary>
        private Dictionary<UInt64, SimSDK.DashInfo> OnlineDashMap = new Dictionary<UInt64, SimSDK.DashInfo>();
        /// <summary>
        /// Fixed LED indexes 0 to 69. SendLeds pads its colors to this length, so with 21 colors
        /// given, 49 black entries are appended.
        /// </summary>
        private readonly byte[] dLedIndexes = Enumerable.Range(0, 70).Select(x => (byte)x).ToArray();
        private AltaviaAirLinkLCDInterface AltaviaInterface = new AltaviaAirLinkLCDInterface();
        public AltaviaWinUsbConnection(string devicePath)
        {
            Microsoft.Win32.SafeHandles.SafeFileHandle deviceHandle = null;
            IntPtr winUsbHandle = IntPtr.Zero;
            UInt32 ReadTimeOutMilliseconds = 0;
            UInt32 WriteTimeOutMilliseconds = 0;
            global::Altavia.SimDeviceHelper.UsbDevice.OpenWinUSBDevice(devicePath, ref deviceHandle, ref winUsbHandle);
            if (deviceHandle != null && !deviceHandle.IsInvalid && winUsbHandle != IntPtr.Zero)
            {
                global::Altavia.SimDeviceHelper.UsbDevice.SetPipePolicy(winUsbHandle, 1, 100, 1, 1, out ReadTimeOutMilliseconds);
                global::Altavia.SimDeviceHelper.UsbDevice.SetPipePolicy(winUsbHandle, 129, 100, 1, 1, out WriteTimeOutMilliseconds);
                DashDeviceHandle = deviceHandle;
                DashWinUsbHandle = winUsbHandle;
                // The reader is started only when both handles opened.
                receiveThread = new Thread(doAirLinkRecv);
                receiveThread.IsBackground = true;
                receiveThread.Start();
            }
        }
        public Microsoft.Win32.SafeHandles.SafeFileHandle DashDeviceHandle { get; }
        public IntPtr DashWinUsbHandle { get; }
        public bool IsDisposed => disposing;

        /// <summary>
        /// Returns a copied snapshot at once if any screen is known. Otherwise it waits up to
        /// updateWaitMs for the next online-list frame, or not at all when updateWaitMs is 0 or
        /// less, and returns whatever is then in the map, possibly an empty list.
        /// </summary>
        public IReadOnlyList<SimSDK.DashInfo> GetOnlineDashList(int updateWaitMs)
        {
            lock (OnlineDashMapLock)
            {
                if (OnlineDashMap.Count > 0)
                {
                    return OnlineDashMap.Values.ToList();
                }
            }
            if (updateWaitMs > 0)
            {
                discoveryCompleted.WaitOne(updateWaitMs);
            }
            lock (OnlineDashMapLock)
            {
                return OnlineDashMap.Values.ToList();
            }
        }

        /// <summary>
        /// Looks the screen up by serial number and also requires matching Pid and Vid. A screen
        /// that went offline or now reports another product gives false and a null current; on
        /// success current is the latest map entry.
        /// </summary>
        public bool TryGetOnlineDash(SimSDK.DashInfo expected, out SimSDK.DashInfo current)
        {
            current = null;
            if (expected == null)
            {
                return false;
            }
            lock (OnlineDashMapLock)
            {
                if (!OnlineDashMap.TryGetValue(expected.SeriaNo, out var candidate) || candidate.Pid != expected.Pid || candidate.Vid != expected.Vid)
                {
                    return false;
                }
                current = candidate;
                return true;
            }
        }
        public event EventHandler<List<SimSDK.TouchPoint>> OnTouch;
        /// <summary>
        /// Treats a missing handle as open; only a handle that reports closed pauses reading.
        /// </summary>
        private bool isAirLinkOpened()
        {
            return !(DashDeviceHandle?.IsClosed ?? false);
        }
        /// <summary>
        /// Blocking read on pipe 129 with a 2000 ms timeout. A null result becomes length 0, which
        /// the receive loop treats as nothing to parse. Dispose aborts this pipe to end a pending
        /// read.
        /// </summary>
        private void readAirLink(out byte[] pData, out int nDataLen)
        {
            pData = global::Altavia.SimDeviceHelper.UsbDevice.ReadPipe(DashWinUsbHandle, 129, 2000);
            nDataLen = pData?.Length ?? 0;
        }
        /// <summary>
        /// Resolution comes from the screen's Pid via GetScreenModel. The data pointer is passed
        /// straight through while writeLock is held.
        /// </summary>
        public void SendBitmap(SimSDK.DashInfo dashInfo, IntPtr data, bool flipDisplay)
        {
            lock (writeLock)
            {
                this.AltaviaInterface.SendBitmap(DashWinUsbHandle, data, GetScreenModel(dashInfo), flipDisplay, dashInfo);
            }
        }

        /// <summary>
        /// A null dashInfo looks up resolution for Pid 0.
        /// </summary>
        public AltaviaVersionInfo GetScreenModel(SimSDK.DashInfo dashInfo)
        {
            LanleLio.AltaviaUsbIds.GetDisplayResolution(dashInfo?.Pid ?? 0, out ushort width, out ushort height);
            return new AltaviaVersionInfo() { Width = width, Height = height };
        }

        /// <summary>
        /// Copies the caller's colors, pads them to 70 with black, then sends one frame that
        /// enables manual LED control followed by the color frames. It returns false at the first
        /// failed write, leaving the remaining frames unsent.
        /// </summary>
        public bool SendLeds(SimSDK.DashInfo dashInfo, List<Color> colors)
        {
            var ledColors = colors.ToList();
            while (ledColors.Count < dLedIndexes.Length)
            {
                ledColors.Add(Color.FromArgb(0, 0, 0));
            }

            lock (writeLock)
            {

                // Holds exactly one target, the master/slave address pair of the given screen.
                var dashes = new List<(byte MasterAddr, byte SlaveAddr)>();
                dashes.Add((dashInfo.MasterAddr, dashInfo.SlaveAddr));

                foreach (var dash in dashes)
                {
                    var setManualLedCtrlPermFrame = SimSDK.DashFrame.GenLedCtrlPermFrame(dash.MasterAddr, dash.SlaveAddr, true);
                    var setLedColorFrames = new List<byte[]>();
                    setLedColorFrames = SimSDK.DashFrame.GenLedColorFrame(dash.MasterAddr, dash.SlaveAddr, dLedIndexes.ToList(), ledColors.ToList());

                    if (!writeWinUSB(setManualLedCtrlPermFrame))
                    {
                        return false;
                    }

                    foreach (var item in setLedColorFrames)
                    {
                        if (!writeWinUSB(item))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private bool writeWinUSB(byte[] pData)
        {
            return global::Altavia.SimDeviceHelper.UsbDevice.WritePipe(DashWinUsbHandle, 1, pData);
        }
        /// <summary>
        /// Reads until disposing is set. Any exception ends the thread silently, after which no
        /// more online-list updates or touch events arrive.
        /// </summary>
        private void doAirLinkRecv()
        {
            try
            {
                while (!disposing)
                {
                    if (isAirLinkOpened())
                    {
                        readAirLink(out byte[] readBuffer, out var readLength);
                        if (readBuffer != null && readLength > 0)
                        {
                            this.AirLinkRecvBuffer.Write(readBuffer, 0, readLength);
                            // Offset of the first byte in the buffer not yet consumed by a handled
                            // frame.
                            var begin = 0;
                            while (true)
                            {
                                // GetBuffer exposes the stream's internal array without copying,
                                // so the stream Length bounds the valid bytes. The search starts
                                // at begin.
                                if (SimSDK.SlinkFrame.PeakFirstFrame(this.AirLinkRecvBuffer.GetBuffer(), (int)this.AirLinkRecvBuffer.Length, begin, out var frameIndex, out var frameLength))
                                {
                                    // Copies the frame into its own array so parsers do not read
                                    // the shared receive buffer.
                                    var receivedFrame = new byte[1024];
                                    Array.Copy(this.AirLinkRecvBuffer.GetBuffer(), frameIndex, receivedFrame, 0, frameLength);
                                    // Network-config frames are recognized and dropped. They are
                                    // checked first so they are never tried as other frame types.
                                    if(SimSDK.AirLinkFrame.TryParseUpNetCfgFrame(receivedFrame, frameLength, out _, out _, out _, out _))
                                    {

                                    }
                                    else if (SimSDK.AirLinkFrame.TryParseUpOnlineDashListFrame(receivedFrame, frameLength, out var dashList))
                                    {
                                        // Every existing serial starts marked for removal. Each
                                        // reported screen is then updated or added, and existing
                                        // ones are unmarked. For example, map {A,B} and frame
                                        // [B,C] gives B updated, C added and A removed, leaving
                                        // {B,C}. An empty list clears the map.
                                        lock (this.OnlineDashMapLock)
                                        {
                                            var masterDashToRemove = new List<UInt64>();
                                            foreach (var kv in this.OnlineDashMap)
                                            {
                                                masterDashToRemove.Add(kv.Key);
                                            }
                                            foreach (var dash in dashList)
                                            {
                                                if (this.OnlineDashMap.ContainsKey(dash.SeriaNo))
                                                {
                                                    //update if existed
                                                    this.OnlineDashMap[dash.SeriaNo] = dash;
                                                    masterDashToRemove.Remove(dash.SeriaNo);
                                                }
                                                else
                                                {
                                                    //add if not exist
                                                    this.OnlineDashMap.Add(dash.SeriaNo, dash);
                                                }
                                            }
                                            //remove 
                                            foreach (var dash in masterDashToRemove)
                                            {
                                                this.OnlineDashMap.Remove(dash);
                                            }
                                        }
                                        // Signaled even for an empty list, so a waiting
                                        // GetOnlineDashList returns once any list arrives.
                                        discoveryCompleted.Set();
                                    }
                                    else
                                    {
                                        if (SimSDK.DashFrame.TryParseUpTouchPonitFrame(receivedFrame, frameLength, out var touchPonits))
                                        {
                                            // Raised on the reader thread. No further frames are
                                            // read until all handlers return.
                                            OnTouch?.Invoke(this, touchPonits);
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                                // The next search starts just after the frame just handled.
                                begin = frameIndex + frameLength;
                            }
                            // Once at least one frame was consumed, only the unread tail is kept.
                            // For example, with 100 bytes buffered and frames ending at offset 80,
                            // the last 20 bytes move to the start. If no frame was found, the
                            // partial bytes stay to be completed by the next read.
                            if (begin > 0)
                            {
                                var buffer = this.AirLinkRecvBuffer.ToArray();
                                this.AirLinkRecvBuffer.SetLength(0);
                                this.AirLinkRecvBuffer.Position = 0;
                                if (begin < buffer.Length)
                                {
                                    this.AirLinkRecvBuffer.Write(buffer, begin, buffer.Length - begin);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// True only when construction obtained both a usable file handle and a WinUSB handle.
        /// </summary>
        public bool Valid => !(DashDeviceHandle?.IsInvalid ?? true) && DashWinUsbHandle != IntPtr.Zero;

        /// <summary>
        /// Sets the flag, aborts the read pipe so a blocked read returns, and waits up to 3 seconds
        /// for the reader. It then closes both handles through local copies, because the properties
        /// are get-only and the close call takes them by ref.
        /// </summary>
        public void Dispose()
        {
            this.disposing = true;
            if (DashWinUsbHandle != IntPtr.Zero)
            {
                global::Altavia.WinUSBHelper.WinUsb_AbortPipe(DashWinUsbHandle, 129);
            }

            receiveThread?.Join(3000);
            var dashDeviceHandle = DashDeviceHandle;
            var dashWinUsbHandle = DashWinUsbHandle;
            global::Altavia.SimDeviceHelper.UsbDevice.CloseWinUSBDevice(ref dashDeviceHandle, ref dashWinUsbHandle);
        }

        /// <summary>
        /// Reports true whatever the clear call did.
        /// </summary>
        public bool ClearScreen(SimSDK.DashInfo dashInfo)
        {
            lock (writeLock)
            {
                AltaviaInterface.ClearScreen(DashWinUsbHandle, GetScreenModel(dashInfo), dashInfo);
            }
            return true;
        }
    }

    /// <summary>
    /// Callers upper-case the device path before Acquire, so the same device reached through
    /// differently cased paths is requested under one key.
    /// </summary>
    public static class AltaviaConnectionPool
    {
        public static readonly SharedWinUsbConnectionManager<AltaviaWinUsbConnection> Instance =
            new SharedWinUsbConnectionManager<AltaviaWinUsbConnection>(path => new AltaviaWinUsbConnection(path));
    }

    public static class AltaviaAirLinkDiscovery
    {
        /// <summary>
        /// Leases each matching WinUSB device in turn and skips invalid ones. It merges their
        /// online lists by serial number, so a serial reported by two devices keeps the later
        /// entry. Each device may wait up to updateWaitMs, so the total time grows with the device
        /// count.
        /// </summary>
        public static IReadOnlyList<SimSDK.DashInfo> GetOnlineScreens(int updateWaitMs = 5000)
        {
            var screens = new Dictionary<ulong, SimSDK.DashInfo>();
            // The service-name test here ignores case, unlike the exact comparison in
            // ConnectToScreen.
            var devices = DeviceInformation.GetDeviceInformation(null, true)
                .FindByVidPid(13936, 2820)
                .Where(device => string.Equals(device.DeviceService, "WINUSB", StringComparison.OrdinalIgnoreCase))
                .ToList();
            foreach (var device in devices)
            {
                var devicePath = device.InterfacePaths?.FirstOrDefault();
                if (string.IsNullOrWhiteSpace(devicePath))
                {
                    continue;
                }

                using (var lease = AltaviaConnectionPool.Instance.Acquire(devicePath.ToUpperInvariant()))
                {
                    if (!lease.Connection.Valid)
                    {
                        continue;
                    }

                    foreach (var screen in lease.Connection.GetOnlineDashList(updateWaitMs))
                    {
                        screens[screen.SeriaNo] = screen;
                    }
                }
            }
            return screens.Values.ToList();
        }
    }
    /// <summary>
    /// Holds one lease and the last-seen screen info while connected. Every screen operation
    /// re-validates that info against the connection's online map.
    /// </summary>
    public class AltaviaAirLinkLCDService : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService, IRemoteLoggingService
    {
        /// <summary>
        /// Named mutex claimed for the connected screen. It is released on close, on a draw
        /// failure, or when a scanned screen is not chosen.
        /// </summary>
        protected MutexHelper2 MutexHelper = new MutexHelper2();
        private MMFHelper MMFHelper = new MMFHelper();
        private IDisposableConnection<AltaviaWinUsbConnection> _lease;
        private SimSDK.DashInfo DashInfo;
        private object touchLock = new object();
        /// <summary>
        /// Written by the reader thread in Connection_OnTouch and read and cleared by PollTouch,
        /// always under touchLock.
        /// </summary>
        private BitmapTouchPoint[] lastTouchPoints = new BitmapTouchPoint[0];
        private bool touchChanged;

        public bool NoPicture()
        {
            return true;
        }

        private AltaviaWinUsbConnection Connection => _lease?.Connection;

        /// <summary>
        /// Reports success without sending anything when no screen is currently online.
        /// </summary>
        public bool ClearScreen()
        {
            if (!TryGetCurrentScreen(out var dashInfo))
            {
                return true;
            }
            return Connection.ClearScreen(dashInfo);
        }

        public bool IsOpen()
        {
            return TryGetCurrentScreen(out _);
        }

        /// <summary>
        /// Unsubscribes before disposing the lease so this service stops receiving touches. The
        /// finally block nulls the lease even if disposal throws, and the method always returns
        /// true.
        /// </summary>
        public bool CloseDisplay()
        {
            try
            {
                if (_lease?.Connection != null)
                {
                    _lease.Connection.OnTouch -= Connection_OnTouch;
                }
                _lease?.Dispose();
                MutexHelper.ReleaseMutex();
                DashInfo = null;
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
            finally
            {
                _lease = null;
            }
            return true;
        }

        /// <summary>
        /// Reads optional extra parameters: a pid filter where 0 means any, a list of excluded
        /// pids, and an LED count defaulting to 21. It scans each matching device for online
        /// screens and claims the first screen whose mutex it obtains and whose serial matches the
        /// requested id. It then returns with the lease and mutex kept; otherwise both are
        /// released.
        /// </summary>
        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            Log("Trying to connect to Altavia screen " + request.screenId);
            var result = new ConnectionResult();
            try
            {
                // A non-numeric value makes Convert throw. The outer catch logs it and rethrows.
                int requestedPid = request.ExtraParamameters != null && request.ExtraParamameters.TryGetValue("pid", out var pidObj) ? Convert.ToInt32(pidObj) : 0;
                var excludedPids = new HashSet<int>();
                // Strings are excluded because a string is itself enumerable as characters. JValue
                // items come from JSON-deserialized parameters.
                if (request.ExtraParamameters != null && request.ExtraParamameters.TryGetValue("excludedPids", out var excludedObj) && excludedObj is System.Collections.IEnumerable excludedPidValues && !(excludedObj is string))
                {
                    foreach (var excludedPid in excludedPidValues)
                    {
                        excludedPids.Add(excludedPid is JValue jvalue ? jvalue.ToObject<int>() : Convert.ToInt32(excludedPid));
                    }
                }
                int ledCount = request.ExtraParamameters != null && request.ExtraParamameters.TryGetValue("LEDsCount", out var ledCountObj) ? Convert.ToInt32(ledCountObj) : (int)21;
                var devices = DeviceInformation.GetDeviceInformation(null, true).FindByVidPid(13936, 2820)
                    .Where(i => i.DeviceService == "WINUSB").ToList();
                var count = 0;
                foreach (var device in devices)
                {
                    IDisposableConnection<AltaviaWinUsbConnection> connection = null;
                    var keepConnection = false;
                    Log("Scanning airlink " + device.InstanceId);
                    var port = device.InterfacePaths?.FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(port))
                    {
                        continue;
                    }
                    connection = AltaviaConnectionPool.Instance.Acquire(port.ToUpperInvariant());
                    if (!connection.Connection.Valid)
                    {
                        Log("Could not open connection to " + device.InstanceId);
                        connection.Dispose();
                        connection = null;
                        continue;
                    }
                    // Waits up to 5 seconds per device when it has not yet reported any screen.
                    var screens = connection.Connection.GetOnlineDashList(5000)
                        .Where(screen => requestedPid == 0 || screen.Pid == requestedPid)
                        .Where(screen => !excludedPids.Contains(screen.Pid))
                        .ToList();
                    result.DiscoveredIds.AddRange(screens.Select(s => s.SeriaNo.ToString()).ToList());
                    if (result.Connected)
                    {
                        continue;
                    }
                    try
                    {
                        foreach (var dashInfo in screens)
                        {
                            // Counts screens examined across all devices, so the "not found" log
                            // appears only when no device reported a matching screen.
                            count++;
                            var releaseMutex = false;
                            try
                            {
                                // The mutex name is keyed by serial number, so each screen gets
                                // its own lock.
                                MutexHelper.ForceCreateSharableMutex("AltaviaSimhubDASH4," + dashInfo.SeriaNo.ToString());
                                if (MutexHelper.WaitForMutex(500))
                                {
                                    Log(string.Format("Found screen {0}", dashInfo.SeriaNo));
                                    // A null screen id accepts the first screen whose mutex is
                                    // obtained.
                                    if (request.screenId == null || dashInfo.SeriaNo.ToString() == request.screenId)
                                    {
                                        Log(string.Format("Connecting to screen {0}", dashInfo.SeriaNo));
                                        Logging.Current.Debug("Connecting to Altavia LCD #" + dashInfo.SeriaNo.ToString());
                                        var screenModel = connection.Connection.GetScreenModel(dashInfo);
                                        result.DisplayWidth = (int)screenModel.Height;
                                        result.DisplayHeight = (int)screenModel.Width;
                                        result.DisplayId = dashInfo.SeriaNo.ToString();
                                        // Serializes the model with its Width and Height for the
                                        // caller.
                                        result.ExtraInfos = Newtonsoft.Json.JsonConvert.SerializeObject(screenModel);
                                        result.ModelName = LanleLio.AltaviaUsbIds.GetDisplayModelName(dashInfo.Pid);
                                        result.Connected = true;
                                        // Screens whose Pid is in the dedicated wheel display set
                                        // get no LEDs; all others get the requested count.
                                        result.AvailableLedCount = LanleLio.AltaviaUsbIds.DedicatedWheelDisplayProductIds.Contains(dashInfo.Pid) ? 0 : ledCount;
                                        _lease = connection;
                                        // A touch arriving before DashInfo is assigned on the next
                                        // line fails TryGetOnlineDash with a null expected screen
                                        // and is ignored.
                                        connection.Connection.OnTouch += Connection_OnTouch;
                                        this.DashInfo = dashInfo;
                                        // Both flags tell the finally blocks to keep the mutex and
                                        // the lease.
                                        keepConnection = true;
                                        releaseMutex = true;
                                        return result;
                                    }
                                }
                                else
                                {
                                    Log(string.Format("Could not open port {0} {1}", device.InstanceId, dashInfo.SeriaNo));
                                }
                            }
                            finally
                            {
                                // Also runs when the wait timed out or the serial did not match,
                                // so no unchosen screen keeps its mutex.
                                if (!releaseMutex)
                                {
                                    MutexHelper.ReleaseMutex();
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Releases the lease when no screen on this device was chosen or an
                        // exception occurred.
                        if (!keepConnection)
                        {
                            connection.Dispose();
                        }
                    }
                }
                if (count == 0)
                {
                    Log("No Altavia LCD found");
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
                throw;
            }
            return result;
        }

        /// <summary>
        /// Takes the latest batch and clears the flag under the lock, then raises outside the lock
        /// so handlers never hold touchLock. Batches that arrive between polls overwrite each
        /// other, so only the newest is raised.
        /// </summary>
        public bool PollTouch()
        {
            BitmapTouchPoint[] points;
            bool shouldRaise = false;
            lock (touchLock)
            {
                points = lastTouchPoints;
                shouldRaise = touchChanged;
                touchChanged = false;
            }
            if (shouldRaise)
            {
                RaiseTouchPointsChanged(points);
            }
            return true;
        }

        /// <summary>
        /// Runs on the reader thread. It keeps only points whose master/slave address matches the
        /// current screen and drops the batch when the screen is offline or no point matches.
        /// </summary>
        private void Connection_OnTouch(object sender, List<SimSDK.TouchPoint> objTouchPoints)
        {
            if (!TryGetCurrentScreen(out var currentScreen))
            {
                return;
            }

            var relevantPoints = objTouchPoints.Where(i =>
                i.MasterAddr == currentScreen.MasterAddr
                && i.SlaveAddr == currentScreen.SlaveAddr);
            if (!relevantPoints.Any())
            {
                return;
            }

            lock (touchLock)
            {
                lastTouchPoints = relevantPoints.Select(ToBitmapTouchPoint).ToArray();
                touchChanged = true;
            }
        }

        /// <summary>
        /// Pressure is scaled from a byte range to 0 to 1, for example 255 becomes 1.0 and 128
        /// becomes about 0.502.
        /// </summary>
        private static BitmapTouchPoint ToBitmapTouchPoint(SimSDK.TouchPoint touchPoint)
        {
            return new BitmapTouchPoint(
                id: (int)touchPoint.ID,
                location: new Point((int)touchPoint.X, (int)touchPoint.Y),
                state: ToBitmapTouchPointState(touchPoint.Type),
                pressure: touchPoint.Pressure / 255f);
        }

        /// <summary>
        /// TOUCH_NONE and any unlisted type map to Released.
        /// </summary>
        private static BitmapTouchPointState ToBitmapTouchPointState(SimSDK.SimTouchType type)
        {
            switch (type)
            {
                case SimSDK.SimTouchType.TOUCH_PRESSED:
                    return BitmapTouchPointState.Pressed;
                case SimSDK.SimTouchType.TOUCH_MOVED:
                    return BitmapTouchPointState.Moved;
                case SimSDK.SimTouchType.TOUCH_CANCELLED:
                    return BitmapTouchPointState.Cancelled;
                case SimSDK.SimTouchType.TOUCH_NONE:
                default:
                    return BitmapTouchPointState.Released;
            }
        }
        /// <summary>
        /// Fails with IOException if the screen is gone before anything is sent. The raised thread
        /// priority is restored in finally. Any failure releases the screen mutex and rethrows, so
        /// another instance can claim the screen.
        /// </summary>
        public unsafe bool Draw(DrawRequest drawRequest)
        {
            try
            {
                var dashInfo = this.GetCurrentScreen();

                // To prevent blocking the touch event, 
                // set the drawing thread to the highest priority.                
                var oldPriority = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                // Pointer into the shared-memory frame named by the request; it is read by
                // SendBitmap while still raised in priority.
                byte* pData = MMFHelper.GetPointer(drawRequest.MMFName);
                try
                {
                    Connection.SendBitmap(dashInfo, (IntPtr)pData, drawRequest.FlipDisplay);
                }
                finally
                {
                    Thread.CurrentThread.Priority = oldPriority;
                }
                return true;
            }
            catch
            {
                MutexHelper.ReleaseMutex();
                throw;
            }
        }

        public bool SetBrightness(int brightness)
        {
            return true;
        }


        /// <summary>
        /// Throws IOException through GetCurrentScreen when the screen is no longer online or
        /// changed model.
        /// </summary>
        public bool SendLeds(Color[] colors)
        {
            return Connection.SendLeds(this.GetCurrentScreen(), colors.ToList());
        }

        /// <summary>
        /// On success it replaces DashInfo with the latest map entry, so later calls use current
        /// addresses. On failure DashInfo is left unchanged, so the screen can be found again if it
        /// returns.
        /// </summary>
        private bool TryGetCurrentScreen(out SimSDK.DashInfo currentScreen)
        {
            var connection = this.Connection;
            var expectedScreen = this.DashInfo;
            if (connection == null || !connection.TryGetOnlineDash(expectedScreen, out currentScreen))
            {
                currentScreen = null;
                return false;
            }
            this.DashInfo = currentScreen;
            return true;
        }

        private SimSDK.DashInfo GetCurrentScreen()
        {
            if (TryGetCurrentScreen(out var screen))
            {
                return screen;
            }
            throw new IOException("The connected Altavia AirLink screen is no longer online or its model changed.");
        }
    }
}
