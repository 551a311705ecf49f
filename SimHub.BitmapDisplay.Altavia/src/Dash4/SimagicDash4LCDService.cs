/*
 * Drives a Simagic dash screen attached over WinUSB, covering discovery, exclusive opening,
 * drawing, LED updates and touch input. ConnectToScreen enumerates matching devices, claims a
 * named mutex per screen serial, opens the WinUSB handles and starts a background reader. Draw,
 * ClearScreen and SendLeds then use the stored handles and model. The reader reassembles incoming
 * bytes into frames, turns touch frames into BitmapTouchPoint arrays and stores the newest set
 * under touchLock, and PollTouch later raises them on the caller's thread. CloseDisplay stops the
 * reader through isClosing and a pipe abort, then releases the mutex and handles.
 */
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using Simagic;
using LanleLio;
using SimHub.BitmapDisplay.Core;
using static SimHub.BitmapDisplay.Altavia.AirLink.SimSDK;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TaltaZa;
using DeviceInformations = TaltaZa.DeviceInformations;
using static Simagic.SimDeviceHelper;

namespace SimHub.BitmapDisplay.Altavia.Dash4
{
    public class SimagicDash4LCDService : BitmapDisplayServiceBase, IBitmapDisplayService
    {
        /// <summary>
        /// Checked by the background reader on every pass; it is set only while CloseDisplay runs
        /// so that the loop exits.
        /// </summary>
        volatile bool isClosing = false;

        protected MutexHelper2 MutexHelper = new MutexHelper2();

        private SimHub.LibUsbNative.Interop.Windows.LibUsbWindows LibUsbWindows = new SimHub.LibUsbNative.Interop.Windows.LibUsbWindows();

        private MMFHelper MMFHelper = new MMFHelper();

        private SimagicDash4Interface SimagicInterface = new SimagicDash4Interface();

        /// <summary>
        /// Non-zero while a screen is connected; IsOpen, the reader and all writes use this handle.
        /// </summary>
        private IntPtr DashWinUsbHandle = IntPtr.Zero;

        private int oldbrightness = -1;

        private Thread readThread;

        public bool NoPicture()
        {
            return true;
        }

        public SimagicInstanceInfo CurrentInstanceInfos { get; private set; }

        private void CheckResult(SimHub.LibUsbNative.Interop.Result result)
        {
            if ((int)result < 0)
            {
                throw new Exception("AlnoNor LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }

        /// <summary>
        /// Needs a prior successful ConnectToScreen, because CurrentInstanceInfos supplies the
        /// model size.
        /// </summary>
        public bool ClearScreen()
        {
            SimagicInterface.ClearScreen(DashWinUsbHandle, CurrentInstanceInfos.Model);
            return true;
        }

        public bool IsOpen()
        {
            return DashWinUsbHandle != IntPtr.Zero;
        }

        private SafeFileHandle DashDeviceHandle;

        /// <summary>
        /// Order matters. Aborting IN pipe 129 unblocks a pending read so the reader can notice
        /// isClosing, and the reader gets up to two seconds to finish before the mutex and handles
        /// are released. The finally block resets the handles and isClosing even when a step
        /// throws, so a later ConnectToScreen starts with no handles.
        /// </summary>
        public bool CloseDisplay()
        {
            isClosing = true;
            try
            {
                if (DashWinUsbHandle != IntPtr.Zero)
                {
                    WinUSBHelper.WinUsb_AbortPipe(DashWinUsbHandle, 129);
                }

                readThread?.Join(2000);

                MutexHelper.ReleaseMutex();
                SimDeviceHelper.UsbDevice.CloseWinUSBDevice(ref DashDeviceHandle, ref DashWinUsbHandle);

                CurrentInstanceInfos = null;
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());
            }
            finally
            {
                DashWinUsbHandle = IntPtr.Zero;
                this.DashDeviceHandle = null;
                this.isClosing = false;
            }

            return true;
        }

        /// <summary>
        /// Uses the parent's serial number when the parent has the same vendor and product id, so
        /// the interface and its parent give one id, then converts that serial to decimal text.
        /// </summary>
        private static string GetScreenId(DeviceInformations.DeviceInformation device)
        {
            var serialId = device.SerialNumber;

            if (device.Parent?.iVID == device.iVID && device.Parent.iPID == device.iPID)
            {
                serialId = device.Parent.SerialNumber ?? serialId;
            }

            return HexToDecimalString(serialId)?.ToUpperInvariant();
        }

        /// <summary>
        /// Reads the serial as hexadecimal and returns its decimal form: "0x1A" and "1A" both give
        /// "26", and "12345" gives "74565". Null or blank input comes back as it was, upper-cased.
        /// Text that is not valid hex or exceeds 64 bits comes back trimmed, without a 0x prefix,
        /// and upper-cased.
        /// </summary>
        public static string HexToDecimalString(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return hex?.ToUpper();

            hex = hex.Trim();

            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                hex = hex.Substring(2);

            try
            {
                ulong value = Convert.ToUInt64(hex, 16);
                return value.ToString().ToUpper();
            }
            catch
            {
                return hex?.ToUpper();
            }
        }

        /// <summary>
        /// Connects to the first matching dash that opens and returns at once. DiscoveredIds lists
        /// every distinct id found, whether it matched or not. If nothing opens, the result stays
        /// unconnected; any exception is logged and rethrown.
        /// </summary>
        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            Log("Trying to connect to Simagic screen " + request.screenId);
            ConnectionResult connectionResult = new ConnectionResult();

            try
            {
                DashDeviceHandle = null;
                DashWinUsbHandle = IntPtr.Zero;

                var descr = DeviceInformations.DeviceInformation.GetDeviceInformation(null, true);



                // A pid of 0 means none was supplied, and both default product ids are searched.
                int pid;
                if (request.ExtraParamameters != null && request.ExtraParamameters.TryGetValue("pid", out var p))
                    pid = Convert.ToInt32(p);
                else
                    pid = 0;

                // LED count reported back to the caller; 21 when not supplied.
                int LEDsCount;
                if (request.ExtraParamameters != null && request.ExtraParamameters.TryGetValue("LEDsCount", out var pLEDsCount))
                    LEDsCount = Convert.ToInt32(pLEDsCount);
                else
                    LEDsCount = 21;

                System.Collections.Generic.IEnumerable<DeviceInformations.DeviceInformation> dashDevices;
                if (pid != 0)
                {
                    dashDevices = descr.FindByVidPid(0x3670, pid);
                }
                else
                {
                    dashDevices = descr.FindByVidPid(0x3670, 0x0607)
                   .Concat(descr.FindByVidPid(0x3670, 0x0608));
                }

                // Only devices bound to the WinUSB service with at least one interface path can be
                // opened below.
                var dashIds = dashDevices
                    .Where(i => string.Equals(i.DeviceService, "WINUSB", StringComparison.OrdinalIgnoreCase))
                    .Where(i => i.InterfacePaths?.Count > 0)
                    .ToList();

                connectionResult.DiscoveredIds.AddRange(
                dashIds
                    .Select(GetScreenId)
                    .Where(i => !string.IsNullOrWhiteSpace(i))
                    .Distinct(StringComparer.OrdinalIgnoreCase));

                int foundDashCount = 0;

                foreach (var wl in dashIds)
                {
                    string screenSerial = GetScreenId(wl);

                    // ignore devices that are not specifically targeted
                    if (!string.IsNullOrWhiteSpace(request.screenId) &&
                        !request.screenId.Equals(screenSerial, StringComparison.OrdinalIgnoreCase))
                        continue;

                    foundDashCount++;

                    //connect
                    try
                    {
                        Log("Scanning dash " + wl.InstanceId);
                        // The mutex is named after the screen serial, so only one holder at a time
                        // can use a given screen; if it is not obtained within 500 ms the device
                        // is skipped.
                        MutexHelper.ForceCreateSharableMutex("SimagicSimhubDASH4" + "," + screenSerial);

                        if (MutexHelper.WaitForMutex(500) == false)
                        {
                            Log("Could not open port " + wl.InstanceId);
                            continue;
                        }

                        SafeFileHandle deviceHandle = null;
                        IntPtr winUsbHandle = IntPtr.Zero;
                        string interfacePath = wl.InterfacePaths.FirstOrDefault();

                        // Any failure here closes whatever was partially opened before moving on;
                        // the finally block then releases the mutex.
                        if (string.IsNullOrWhiteSpace(interfacePath)
                            || SimDeviceHelper.UsbDevice.OpenWinUSBDevice(interfacePath, ref deviceHandle, ref winUsbHandle) == false
                            || deviceHandle == null || deviceHandle.IsInvalid || winUsbHandle == IntPtr.Zero)
                        {
                            SimDeviceHelper.UsbDevice.CloseWinUSBDevice(ref deviceHandle, ref winUsbHandle);
                            Log("Could not open WinUSB interface for dash " + wl.InstanceId);
                            continue;
                        }

                        SimDeviceHelper.UsbDevice.SetPipePolicy(winUsbHandle, 0x01, 100, 1, 1, out _);         // keep the buffer as small as possible to minimize latency
                        SimDeviceHelper.UsbDevice.SetPipePolicy(winUsbHandle, 0x81, 100, 1, 1, out _);     // keep the buffer as small as possible to minimize latency

                        // The model's resolution comes from the product id, not from a query to
                        // the device.
                        var currentModel = SimagicInterface.GetInstanceInfos(wl.iPID);
                        Log($"Found screen {screenSerial}");

                        if (string.IsNullOrWhiteSpace(request.screenId) ||
                            string.Equals(screenSerial, request.screenId, StringComparison.OrdinalIgnoreCase))
                        {
                            Log("Connecting to screen " + screenSerial);
                            Logging.Current.Debug("Connecting to Simagic LCD #" + screenSerial);
                            // The reported width and height are the model's height and width
                            // swapped, while ExtraInfos carries the model unchanged.
                            connectionResult.DisplayWidth = currentModel.Model.Height;
                            connectionResult.DisplayHeight = currentModel.Model.Width;
                            connectionResult.DisplayId = screenSerial;
                            connectionResult.ExtraInfos = JsonConvert.SerializeObject(currentModel.Model);

                            this.CurrentInstanceInfos = currentModel;
                            connectionResult.DisplayId = screenSerial;
                            connectionResult.ModelName = SimagicUsbIds.GetDisplayModelName(wl.iPID);
                            connectionResult.Connected = true;
                            connectionResult.AvailableLedCount = LEDsCount; 

                            // Handles are stored before the reader starts, because doUsbRecv reads
                            // them from these fields.
                            DashDeviceHandle = deviceHandle;
                            DashWinUsbHandle = winUsbHandle;

                            readThread = new Thread(() => doUsbRecv())
                            {
                                IsBackground = true
                            };
                            readThread.Start();

                            return connectionResult;
                        }
                    }
                    finally
                    {
                        // The mutex stays held only for the connected screen. It is released after
                        // every skipped or failed attempt, and CloseDisplay releases it later for
                        // the connected one.
                        if (!connectionResult.Connected)
                        {
                            MutexHelper.ReleaseMutex();
                        }
                    }
                }

                if (foundDashCount == 0)
                {
                    Log("No Simagic LCD found");
                }
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());
                throw;
            }

            return connectionResult;
        }

        /// <summary>
        /// Sends the frame from the named memory-mapped buffer, which must hold Width*Height*4
        /// bytes for the current model. Thread priority is raised for the send and restored in the
        /// inner finally. Any failure closes the display before rethrowing, so IsOpen then reports
        /// false.
        /// </summary>
        public bool Draw(DrawRequest drawRequest)
        {
            try
            {
                ThreadPriority oldThreadPriority = Thread.CurrentThread.Priority;

                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                unsafe
                {
                    byte* data = MMFHelper.GetPointer(drawRequest.MMFName);

                    try
                    {
                        SimagicInterface.SendBitmap(DashWinUsbHandle, (IntPtr)data, CurrentInstanceInfos.Model, drawRequest.FlipDisplay);

                    }
                    finally
                    {
                        Thread.CurrentThread.Priority = oldThreadPriority;
                    }
                }
                return true;
            }
            catch
            {
                CloseDisplay();
                throw;
            }
        }





        bool touchChanged = false;

        /// <summary>
        /// Takes the newest touch set and clears the flag under the lock, then raises the event
        /// outside it so handlers never hold up the reader. Only the latest set since the previous
        /// poll is delivered, because earlier ones are overwritten. Always returns true.
        /// </summary>
        public bool PollTouch()
        {
            BitmapTouchPoint[] points;
            bool changed = false;

            lock (touchLock)
            {
                points = lastTouchPoints;
                changed = touchChanged;
                touchChanged = false;
            }

            if (changed)
                RaiseTouchPointsChanged(points);

            return true;
        }




        public bool SetBrightness(int brightness)
        {
            if (oldbrightness != brightness)
            {
                oldbrightness = brightness;
            }

            return true;
        }


        /// <summary>
        /// Seventy LED indexes, 0x00 through 0x45, sent with every LED update.
        /// </summary>
        readonly byte[] dLedIndexes = new byte[]
        {
            0x00,0x01,0x02,0x03,0x04,0x05,0x06,0x07,0x08,0x09,0x0a,0x0b,0x0c,0x0d,0x0e,0x0f,0x10,0x11,0x12,0x13,0x14,0x15,0x16,0x17,0x18,0x19,0x1a,0x1b,0x1c,0x1d,0x1e,0x1f,
        0x20, 0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27, 0x28, 0x29, 0x2a, 0x2b, 0x2c, 0x2d, 0x2e, 0x2f, 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x3b, 0x3c, 0x3d, 0x3e, 0x3f,0x40,0x41,0x42,0x43,0x44,0x45
        };
        /// <summary>
        /// Pads the colors with black up to 70 entries so every index has a color. It sends the
        /// toggle frame first and then the LED frames; the write results are ignored and true is
        /// returned.
        /// </summary>
        public bool SendLeds(System.Drawing.Color[] colors)
        {
            var lstColors = colors.ToList();

            while (lstColors.Count < dLedIndexes.Length)
            {
                lstColors.Add(System.Drawing.Color.FromArgb(0, 0, 0));
            }

            byte[] buffer = SimDeviceHelper.simGenSimhubLedCtrlToggleFrameForDash(true);
            var lstBuffers = SimDeviceHelper.simGenLedCtrlFrameForDash(dLedIndexes.ToList(), lstColors);

            this.writeWinUSB(buffer);

            foreach (var buffer2 in lstBuffers)
            {
                this.writeWinUSB(buffer2);
            }

            return true;
        }



        /// <summary>
        /// Writes to OUT pipe 1, the same pipe that carries image frames.
        /// </summary>
        private bool writeWinUSB(byte[] pData)
        {
            // -------------------- WINUSB --------------------
            return SimDeviceHelper.UsbDevice.WritePipe(DashWinUsbHandle, 1, pData);
        }

        /// <summary>
        /// Reads from IN pipe 129 with a 2000 ms timeout; a null result becomes length 0.
        /// </summary>
        private void readUsb(out byte[] pData, out int nDataLen)
        {
            pData = SimDeviceHelper.UsbDevice.ReadPipe(DashWinUsbHandle, 129, 2000);
            nDataLen = pData?.Length ?? 0;
        }

        private bool isUsbOpened()
        {
            return DashWinUsbHandle != IntPtr.Zero;
        }

        /// <summary>
        /// True unless a device handle exists and is closed, so it is also true when no handle has
        /// been set.
        /// </summary>
        private bool isAirLinkOpened()
        {
            return !(DashDeviceHandle?.IsClosed ?? false);
        }

        private MemoryStream UsbRecvBuffer = new MemoryStream();

        /// <summary>
        /// Reader loop that sleeps 10 ms between passes until isClosing is set. Received bytes are
        /// appended to UsbRecvBuffer, so a frame split across reads is completed by later reads.
        /// </summary>
        private void doUsbRecv()
        {
            while (isClosing==false)
            {

                if (this.isAirLinkOpened())
                {
                    byte[] buf;
                    int len;
                    readUsb(out buf, out len);

                    if (buf != null && len > 0)
                    {
                        UsbRecvBuffer.Write(buf, 0, len);
                        int consumed = 0;

                        // Extracts frames one at a time, searching from consumed onward, until no
                        // complete frame remains.
                        while (true)
                        {
                            byte[] pending = UsbRecvBuffer.GetBuffer();
                            if (!SlinkFrame.PeakFirstFrame(in pending, (int)UsbRecvBuffer.Length, consumed, out int frameStart, out int frameLength))
                            {
                                break;
                            }

                            // The copy buffer is at least 1024 bytes even for shorter frames;
                            // frameLength tells the parser how much of it is valid.
                            byte[] frame = new byte[Math.Max(1024, frameLength)];
                            Array.Copy(UsbRecvBuffer.GetBuffer(), frameStart, frame, 0, frameLength);

                            // Only touch frames are acted on; any other frame is skipped but still
                            // counted as consumed.
                            if (DashFrame.TryParseUpTouchPonitFrame(frame, frameLength, out List<TouchPoint> lstTouchPoint))
                            {
                                lock (touchLock)
                                {
                                    this.lastTouchPoints = lstTouchPoint
                                         .Select(ToBitmapTouchPoint)
                                         .ToArray();

                                    touchChanged = true;
                                }
                            }

                            consumed = frameStart + frameLength;
                        }

                        // Drops consumed bytes and moves the rest to the start of the stream. With
                        // 100 bytes buffered and one frame at offset 10 of length 60, consumed is
                        // 70 and the last 30 bytes wait for the next read.
                        if (consumed > 0)
                        {
                            byte[] remaining = UsbRecvBuffer.ToArray();
                            UsbRecvBuffer.SetLength(0);
                            UsbRecvBuffer.Position = 0;
                            if (consumed < remaining.Length)
                            {
                                UsbRecvBuffer.Write(remaining, consumed, remaining.Length - consumed);
                            }
                        }
                    }
                }

                Thread.Sleep(10);
            }
        }



        /// <summary>
        /// Guards lastTouchPoints and touchChanged, which the reader thread writes and PollTouch
        /// reads.
        /// </summary>
        readonly object touchLock = new object();
        BitmapTouchPoint[] lastTouchPoints = new BitmapTouchPoint[0];

        /// <summary>
        /// Pressure is divided by 255, so 255 becomes 1.0 and 128 about 0.50.
        /// </summary>
        private static BitmapTouchPoint ToBitmapTouchPoint(TouchPoint touchPoint)
        {
            return new BitmapTouchPoint(
                touchPoint.ID,
                new System.Drawing.Point(touchPoint.X, touchPoint.Y),
                ToBitmapTouchPointState(touchPoint.Type),
                touchPoint.Pressure / 255f);
        }

        /// <summary>
        /// Any type other than pressed, moved or cancelled is reported as released.
        /// </summary>
        private static BitmapTouchPointState ToBitmapTouchPointState(SimTouchType type)
        {
            switch (type)
            {
                case SimTouchType.TOUCH_PRESSED:
                    return BitmapTouchPointState.Pressed;
                case SimTouchType.TOUCH_MOVED:
                    return BitmapTouchPointState.Moved;
                case SimTouchType.TOUCH_CANCELLED:
                    return BitmapTouchPointState.Cancelled;
                default:
                    return BitmapTouchPointState.Released;
            }
        }
    }
}
