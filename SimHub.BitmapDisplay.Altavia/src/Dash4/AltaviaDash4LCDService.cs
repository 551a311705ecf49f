/*
 * Drives one Altavia dash screen. It finds WinUSB devices with vendor 0x3670 and product 0x607,
 * claims one through a named mutex keyed by its serial, and keeps its USB handles for drawing,
 * LEDs and touch. ConnectToScreen opens the device and starts a background thread that reads pipe
 * 0x81, splits the bytes into frames and records the latest touch under touchLock. PollTouch later
 * hands that state to RaiseTouchChanged on the caller's thread. Draw and ClearScreen pass pixels
 * to AltaviaDash4Interface and need CurrentInstanceInfos from a successful connect, and
 * CloseDisplay stops the reader, releases the mutex and closes the handles.
 */
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.Altavia.Dash4;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using TaltaZa.DeviceInformations;
using System.IO;
using SimHub.BitmapDisplay.Altavia.AirLink.SimSDK;

namespace SimHub.BitmapDisplay.Altavia.Dash4
{
    public class AltaviaDash4LCDService : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService, IRemoteLoggingService
    {
        /// <summary>
        /// Set by CloseDisplay so doUsbRecv leaves its loop; reset once closing finishes.
        /// </summary>
        private bool isClosing;

        /// <summary>
        /// Holds the named mutex taken in ConnectToScreen; it is released by CloseDisplay, by Draw
        /// on failure and after connect attempts that do not succeed.
        /// </summary>
        protected MutexHelper2 MutexHelper = new MutexHelper2();
        private SafeFileHandle DashDeviceHandle;
        private Thread readThread;
        private SimHub.LibUsbNative.Interop.Windows.LibUsbWindows LibUsbWindows = new SimHub.LibUsbNative.Interop.Windows.LibUsbWindows();

        MMFHelper MMFHelper = new MMFHelper();

        private AltaviaDash4Interface AltaviaInterface = new AltaviaDash4Interface();

        /// <summary>
        /// Non-zero only while connected; IsOpen and isUsbOpened test it, and every pipe read and
        /// write goes through it.
        /// </summary>
        private nint DashWinUsbHandle = IntPtr.Zero;

        private int oldbrightness = -1;
        private enum PID
        {
            PID_SCREEN_4 = 0x607
        }

        /// <summary>
        /// Only VID_ALTAVIA is used in this file.
        /// </summary>
        private enum VID
        {
            VID_ST = 0x0483,
            VID_VJOY = 0x1234,
            VID_ALTAVIA = 0x3670,
            VID_SCREEN_4 = 0x2207
        }

        public bool NoPicture()
        {
            return true;
        }

        public AltaviaInstanceInfo CurrentInstanceInfos { get; private set; }

        private void CheckResult(Result result)
        {
            if (result < 0)
            {
                throw new Exception("AlnoNor LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }
        /// <summary>
        /// LED numbers 0 to 69, 70 entries; SendLeds pads its colors to this count and sends these
        /// indexes with them.
        /// </summary>
        private readonly byte[] dLedIndexes = new byte[] {
                  (byte)0,(byte)1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16,17,18,19,20,21,22,23,24,25,26,27,28,29,30,31,32,33,34,35,36,37,38,39,40,41,42,43,44,45,46,47,48,49,50,51,52,53,54,55,56,57,58,59,60,61,62,63,64,65,66,67,68,69
          };


        /// <summary>
        /// Needs a prior successful connect, since it reads CurrentInstanceInfos.Model.
        /// </summary>
        public bool ClearScreen()
        {
            AltaviaInterface.ClearScreen(DashWinUsbHandle, CurrentInstanceInfos.Model);
            return true;
        }
        public bool IsOpen()
        {
            return DashWinUsbHandle != IntPtr.Zero;

        }

        /// <summary>
        /// Order matters: isClosing is set first so the reader leaves its loop, Join waits up to 2
        /// seconds for it, and only then is the mutex released and the handles closed. Errors are
        /// logged rather than thrown, and the finally block still clears the handles and thread, so
        /// IsOpen reports false afterwards.
        /// </summary>
        public bool CloseDisplay()
        {
            isClosing = true;
            try
            {
                readThread?.Join(2000);
                MutexHelper.ReleaseMutex();

                global::Altavia.SimDeviceHelper.UsbDevice.CloseWinUSBDevice(ref DashDeviceHandle, ref DashWinUsbHandle);
                CurrentInstanceInfos = null;

            }
            catch (Exception E)
            {
                SimHub.Logging.Current.Error(E.ToString());
            }
            finally
            {
                DashWinUsbHandle = IntPtr.Zero;
                DashDeviceHandle = null;
                readThread = null;
                isClosing = false;
            }

            return true;
        }
        /// <summary>
        /// Turns a hex serial into decimal digits, with or without a 0x prefix: "0x1A" and "1a"
        /// both give "26". Null stays null, blank input comes back uppercased, and text that is not
        /// hex or overflows 64 bits is returned trimmed, without prefix, in upper case.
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
        /// Screens are matched by their decimal serial; with an empty screenId the first device
        /// that opens is taken.
        /// </summary>
        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            Log("Trying to connect to Altavia screen " + request.screenId);


            ConnectionResult result = new ConnectionResult();


            try
            {

                // Handles are cleared first, so an attempt that finds nothing leaves IsOpen false.
                DashDeviceHandle = null;
                DashWinUsbHandle = IntPtr.Zero;
                // Only devices bound to the WinUSB service are considered.
                var devs = DeviceInformation.GetDeviceInformation().FindByVidPid((int)VID.VID_ALTAVIA, (int)PID.PID_SCREEN_4).Where(i => i.DeviceService == "WINUSB").ToList();
                // Every detected serial is listed, including ones that do not match the requested
                // screenId.
                result.DiscoveredIds.AddRange(devs.Select(i => HexToDecimalString(i.SerialNumber)?.ToUpper()).ToList());


                var actualTried = 0;
                foreach (var d in devs)
                {
                    // Case-insensitive serial filter; devices that fail it are not counted in
                    // actualTried.
                    if (!string.IsNullOrWhiteSpace(request.screenId))
                    {
                        if (!(request.screenId?.Equals(HexToDecimalString(d.SerialNumber), StringComparison.InvariantCultureIgnoreCase) ?? false))
                            continue;
                    }
                    actualTried++;
                    try
                    {
                        Log("Scanning dash " + d.InstanceId);


                        SafeFileHandle deviceHandle;
                        IntPtr winUsbHandle;
                        var interfacePath = d.InterfacePaths.FirstOrDefault();
                        var screenSerial = HexToDecimalString(d.SerialNumber); ;
                        // The mutex name carries the serial, so each screen has its own lock; the
                        // wait is capped at 500 ms, and a screen whose mutex cannot be taken in
                        // that time is skipped instead of blocking.
                        MutexHelper.ForceCreateSharableMutex("AltaviaSimhubDASH4," + screenSerial);

                        if (MutexHelper.WaitForMutex(500))
                        {
                            deviceHandle = null;
                            winUsbHandle = IntPtr.Zero;

                            uint appliedTimeoutMs = 0;
                            global::Altavia.SimDeviceHelper.UsbDevice.OpenWinUSBDevice(interfacePath.ToUpper(), ref deviceHandle, ref winUsbHandle);

                            // A failed open disposes the file handle and moves on; the finally
                            // block then releases the mutex, because result.Connected is still
                            // false.
                            if (deviceHandle == null || deviceHandle.IsInvalid || winUsbHandle == IntPtr.Zero)
                            {
                                deviceHandle?.Dispose();
                                Log("Could not open port " + d.InstanceId);
                                continue;
                            }
                            global::Altavia.SimDeviceHelper.UsbDevice.SetPipePolicy(winUsbHandle, (byte)WinUSBPipeType.PIPE_BULK_OUT, 100, 1, 1, out appliedTimeoutMs);
                            var infos = AltaviaInterface.GetInstanceInfos();

                            Log("Found screen " + screenSerial);
                            if (string.IsNullOrWhiteSpace(request.screenId) || screenSerial == request.screenId)
                            {
                                Log("Connecting to screen " + screenSerial);

                                Logging.Current.Debug("Connecting to Altavia LCD #" + screenSerial);
                                // Reported width and height are the model's swapped, 480 by 800
                                // for the fixed 800x480 model.
                                result.DisplayWidth = (int)infos.Model.Height;
                                result.DisplayHeight = (int)infos.Model.Width;
                                result.DisplayId = screenSerial;
                                result.ExtraInfos = JsonConvert.SerializeObject(infos.Model);
                                CurrentInstanceInfos = infos;
                                result.DisplayId = screenSerial;
                                result.ModelName = "Altavia LCD";
                                result.Connected = true;
                                result.AvailableLedCount = 21;

                                DashDeviceHandle = deviceHandle;
                                DashWinUsbHandle = winUsbHandle;

                                // The thread starts only after the handles are stored, since
                                // doUsbRecv reads through DashWinUsbHandle and checks that it is
                                // still the current readThread.
                                readThread = new Thread(() =>
                                {
                                    doUsbRecv();
                                });
                                readThread.Start();
                                // Returning here with Connected true makes the finally block keep
                                // the mutex held.
                                return result;

                            }


                        }
                        else
                        {
                            Log("Could not open port " + d.InstanceId);
                        }

                    }
                    finally
                    {
                        // Releases the mutex for every device tried without connecting, whether it
                        // was skipped or failed to open.
                        if (!result.Connected)
                        {
                            MutexHelper.ReleaseMutex();

                        }
                    }
                }
                if (actualTried == 0)
                {
                    Log("No Altavia LCD found");

                }

            }
            catch (Exception E)
            {
                // Logs and rethrows, so the caller still sees the failure.
                SimHub.Logging.Current.Error(E.ToString());
                throw;
            }


            return result;

        }



        /// <summary>
        /// Reads 4-byte pixels from the memory-mapped region named in the request and sends them;
        /// thread priority is raised to Highest for the send and restored in finally even when it
        /// throws. Any exception releases the mutex before propagating, so another owner can claim
        /// the screen.
        /// </summary>
        public unsafe bool Draw(DrawRequest drawRequest)
        {
            try
            {
                var old = global::System.Threading.Thread.CurrentThread.Priority;
                global::System.Threading.Thread.CurrentThread.Priority = global::System.Threading.ThreadPriority.Highest;
                var pointer = MMFHelper.GetPointer(drawRequest.MMFName);
                try
                {
                    AltaviaInterface.SendBitmap(DashWinUsbHandle, (nint)pointer, CurrentInstanceInfos.Model, drawRequest.FlipDisplay);

                }
                finally
                {
                    global::System.Threading.Thread.CurrentThread.Priority =old ;
                }

                return true;
            }
            catch
            {
                MutexHelper.ReleaseMutex();
                throw;
            }
        }

        /// <summary>
        /// Written by the reader thread and read by PollTouch, always under touchLock; null means
        /// no finger is down.
        /// </summary>
        private Point? lastTouch;
        bool touchChanged = false;
        object touchLock = new object();
        public bool PollTouch()
        {
            Point? pt;
            bool changed = false;
            lock (touchLock)
            {
                // Reads and clears the flag in one locked step, so a change is reported once;
                // several changes between polls collapse into the latest one.
                pt = lastTouch; changed = touchChanged; touchChanged = false;
            }
            if (changed)
                RaiseTouchChanged(pt);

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
        /// Shorter color arrays are padded with black to 70 entries, while a longer array is passed
        /// on in full. The frame from simGenSimhubLedCtrlToggleFrameForDash(true) is written before
        /// the LED frames.
        /// </summary>
        public bool SendLeds(Color[] colors)
        {
            var clrs = colors.ToList();
            while(clrs.Count < dLedIndexes.Length )
            {
                clrs.Add(Color.FromArgb(0, 0, 0));

            }
            var pss =global::Altavia.SimDeviceHelper.simGenSimhubLedCtrlToggleFrameForDash(true);
            var payloads =global::Altavia.SimDeviceHelper.simGenLedCtrlFrameForDash(dLedIndexes.ToList(), clrs);
            writeWinUSB(pss);

            foreach (var payload in payloads)
                writeWinUSB(payload);
            return true;
        }

        /// <summary>
        /// Writes to pipe 1, the same pipe used for image packets.
        /// </summary>
        private bool writeWinUSB(byte[] pData)
        {
            return global::Altavia.SimDeviceHelper.UsbDevice.WritePipe(DashWinUsbHandle, 1,pData);
        }

        /// <summary>
        /// Reads endpoint 0x81 with a 2000 timeout; a null read gives length 0.
        /// </summary>
        private void readUsb(out byte[] pData, out int nDataLen)
        {
            pData = global::Altavia.SimDeviceHelper.UsbDevice.ReadPipe(DashWinUsbHandle, 0x81, 2000);

            nDataLen = pData?.Length ?? 0;
        }


        private bool isUsbOpened()
        {
            return DashWinUsbHandle != IntPtr.Zero;
        }

        /// <summary>
        /// True when there is no handle yet as well as when it is open; false only for a closed
        /// handle.
        /// </summary>
        private bool isAirLinkOpened()
        {
            return !(DashDeviceHandle?.IsClosed ?? false);
        }
        /// <summary>
        /// Gathers raw bytes across reads, so a frame spread over several reads can be completed;
        /// only the reader thread touches it.
        /// </summary>
        private System.IO.MemoryStream UsbRecvBuffer = new System.IO.MemoryStream();

        /// <summary>
        /// Loops until isClosing is set or readThread no longer points to this thread, so
        /// CloseDisplay or a newer connect ends an older loop.
        /// </summary>
        private void doUsbRecv()
        {
            while (!isClosing && readThread == Thread.CurrentThread)
            {
                if (isAirLinkOpened())
                {
                    byte[] pData;
                    int nDataLen;

                    readUsb(out pData, out nDataLen);
                    if (pData != null && nDataLen > 0)
                    {
                        UsbRecvBuffer.Write(pData, 0, nDataLen);
                        var nOffset = 0;
                        while (true)
                        {
                            int nBegPos;
                            int nEndPos;

                            // GetBuffer exposes the internal array, which can be longer than the
                            // data written, so the real length is passed separately.
                            var arry=UsbRecvBuffer.GetBuffer();
                            // nEndPos is used as the frame's length counted from nBegPos, both in
                            // the copy and when advancing nOffset.
                            if (!SlinkFrame.PeakFirstFrame(in arry, (int)UsbRecvBuffer.Length, nOffset, out nBegPos, out nEndPos))
                            {
                                break;
                            }

                            byte[] pFrame = new byte[1024 * 1];
                            Array.Copy(UsbRecvBuffer.GetBuffer(), nBegPos, pFrame, 0, nEndPos);

                            List<TouchPoint> touchPoints;
                            // Only touch-point frames change touch state; any other frame is
                            // stepped over.
                            if (DashFrame.TryParseUpTouchPonitFrame(pFrame, nEndPos, out touchPoints))
                            {
                                bool pressed = false;
                                // Only point 0 is tracked: a press or move stores its position,
                                // and a frame without such a point counts as a release that sets
                                // lastTouch to null.
                                foreach (TouchPoint point in touchPoints)
                                    if (point.ID == 0)
                                        if (point.Type == SimTouchType.TOUCH_PRESSED || point.Type == SimTouchType.TOUCH_MOVED)
                                        {
                                            lock(touchLock)
                                            {
                                                lastTouch = new Point((int)point.X, (int)point.Y);
                                                touchChanged = true;
                                            }
                                            pressed = true;
                                        }
                                if(!pressed)
                                {
                                    lock (touchLock)
                                    {
                                        lastTouch = null;
                                        touchChanged = true;
                                    }
                                }
                            }

                            // The next scan starts right after this frame.
                            nOffset = nBegPos + nEndPos;
                        }

                        // Drops consumed bytes and moves any partial tail to the front. Example:
                        // 300 bytes buffered with frames ending at 256 leave 44 bytes for the next
                        // read to extend.
                        if (nOffset > 0)
                        {
                            var tmp = UsbRecvBuffer.ToArray();

                            UsbRecvBuffer.SetLength(0);
                            UsbRecvBuffer.Position = 0;
                            if (nOffset < tmp.Length)
                            {
                                UsbRecvBuffer.Write(tmp, nOffset, tmp.Length - nOffset);
                            }
                        }
                    }
                }
                // 10 ms pause between reads, on top of the read's own wait of up to 2000 on the
                // pipe.
                Thread.Sleep(10);
            }
        }
    }

}
