/*
 * Owns one opened WinUSB handle to an AirLink receiver, shared through SimagicConnectionPool by
 * the services that lease the same device path. The constructor opens the device and starts a
 * background thread that reads the IN pipe and splits the byte stream into frames. That thread
 * keeps OnlineDashMap in step with the receiver's dash list and forwards touch frames through
 * OnTouch. Bitmap, clear and LED writes serialize on writeLock, and Dispose stops the reader
 * before closing both handles.
 */
using System;
using System.IO;
using System.Collections.Generic;
using static Simagic.SimDeviceHelper;
using System.Threading;
using static SimHub.BitmapDisplay.Altavia.AirLink.SimSDK;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using Microsoft.Win32.SafeHandles;
using System.Drawing;

namespace SimHub.BitmapDisplay.Altavia.AirLink
{
    public sealed class SimagicWinUsbConnection : IDisposable
    {
        public SafeFileHandle DashDeviceHandle { get; }
        public IntPtr DashWinUsbHandle { get; }

        /// <summary>
        /// Volatile because the receive thread polls it. Once it is set, the reader loops end after
        /// their current read.
        /// </summary>
        private volatile bool disposing = false;

        public bool IsDisposed => disposing;

        private Thread receiveThread;

        private object writeLock = new object();

        /// <summary>
        /// Auto-reset: it is set each time a dash-list frame is processed, and one waiting
        /// GetOnlineDashList call consumes the signal.
        /// </summary>
        private AutoResetEvent discoveryCompleted = new AutoResetEvent(false);

        /// <summary>
        /// Holds received bytes not yet parsed into whole frames. Only the receive thread uses it.
        /// </summary>
        MemoryStream AirLinkRecvBuffer = new MemoryStream();

        /// <summary>
        /// Fixed model reported to callers; the service serializes it into ExtraInfos.
        /// </summary>
        public SimagicVersionInfo ScreenModel { get; } = new SimagicVersionInfo() { Height = 480, Width = 800 };

        private readonly object OnlineDashMapLock = new object();
        private Dictionary<ulong, DashInfo> OnlineDashMap = new Dictionary<ulong, DashInfo>();

        /// <summary>
        /// Seventy LED indexes, 0 through 69, are sent with every color update. SendLeds pads the
        /// color list to this length.
        /// </summary>
        private readonly byte[] dLedIndexes = new byte[] {
            0,1,2,3,4,5,6,7,8,9,10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40,
            41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69,
        };

        AltaviaAirLinkLCDInterface SimagicInterface = new AltaviaAirLinkLCDInterface();

        /// <summary>
        /// If opening fails, the handles stay null or zero, Valid is false and no receive thread is
        /// started.
        /// </summary>
        public SimagicWinUsbConnection(string devicePath)
        {
            SafeFileHandle deviceHandle = null;
            IntPtr winUsbHandle = IntPtr.Zero;

            UsbDevice.OpenWinUSBDevice(devicePath, ref deviceHandle, ref winUsbHandle);

            if (deviceHandle != null && !deviceHandle.IsInvalid && winUsbHandle != IntPtr.Zero)
            {
                UsbDevice.SetPipePolicy(winUsbHandle, 0x01, 100, 1, 1, out var validate);

                DashDeviceHandle = deviceHandle;
                DashWinUsbHandle = winUsbHandle;

                receiveThread = new Thread(doAirLinkRecv);
                receiveThread.IsBackground = true;

                receiveThread.Start();
            }
        }

        public event EventHandler<List<TouchPoint>> OnTouch;

        public IReadOnlyList<DashInfo> GetOnlineDashList(int updateWaitMs)
        {
            // Waits for the next dash-list frame or the timeout, whichever comes first; a signal
            // left over from an earlier frame returns at once. In either case it returns a copy of
            // the current map, which may be empty.
            if (updateWaitMs > 0)
                discoveryCompleted.WaitOne(updateWaitMs);

            lock (OnlineDashMapLock)
                return OnlineDashMap.Values.ToList();
        }

        private bool isAirLinkOpened()
        {
            return !(DashDeviceHandle?.IsClosed == true);
        }

        private void readAirLink(out byte[] pData, out int nDataLen)
        {
            //read timeout = 2000ms
            pData = UsbDevice.ReadPipe(DashWinUsbHandle, 0x81, 2000);
            // A null read (timeout or failure) gives length 0, which the caller skips.
            nDataLen = pData?.Length ?? 0;
            return;
        }

        public void SendBitmap(DashInfo dashInfo, IntPtr data, bool flipDisplay)
        {
            lock (writeLock)
                SimagicInterface.SendBitmap(DashWinUsbHandle, data, ScreenModel, flipDisplay, dashInfo);
        }

        public bool SendLeds(DashInfo dashInfo, List<Color> colors)
        {
            var colorList = colors.ToList();
            // Example: the service's 21 colors get 49 black entries appended to reach 70.
            while (colorList.Count < dLedIndexes.Length)
                colorList.Add(Color.FromArgb(0, 0, 0));

            lock (writeLock)
            {
                List<(byte, byte)> colorAddrModes = new() { (dashInfo.MasterAddr, dashInfo.SlaveAddr) };

                foreach (var colorAddrMode in colorAddrModes)
                {
                    byte[] faPermCtrl = DashFrame.GenLedCtrlPermFrame(colorAddrMode.Item1, colorAddrMode.Item2, true);
                    List<byte[]> faColorSet = new List<byte[]>();
                    faColorSet = DashFrame.GenLedColorFrame(colorAddrMode.Item1, colorAddrMode.Item2, dLedIndexes.ToList(), colorList);

                    // The permission frame goes first. The first failed write stops the update and
                    // returns false, leaving the later frames unsent.
                    if (!writeWinUSB(faPermCtrl))
                        return false;

                    foreach (byte[] fa in faColorSet)
                    {
                        if (!writeWinUSB(fa))
                            return false;
                    }
                }
            }

            return true;
        }

        private bool writeWinUSB(byte[] pData)
        {
            return UsbDevice.WritePipe(DashWinUsbHandle, 0x01, pData);
        }

        /// <summary>
        /// The outer loop restarts reading after any exception, and the handler drops the partial
        /// buffer so parsing resumes on fresh data. Both loops end once disposing is set.
        /// </summary>
        private void doAirLinkRecv()
        {
            while (!disposing)
            try
            {
                while (!disposing)
                {
                    if (isAirLinkOpened())
                    {
                        readAirLink(out byte[] pData, out int nDataLen);

                        if (pData != null && nDataLen > 0)
                        {
                            AirLinkRecvBuffer.Write(pData, 0, nDataLen);
                            int nParsedTotal = 0;
                            // Frames are searched from nParsedTotal, the end of the last frame
                            // taken, so each frame is handled once.
                            while (SlinkFrame.PeakFirstFrame(AirLinkRecvBuffer.GetBuffer(), (int)AirLinkRecvBuffer.Length, nParsedTotal, out int nFrameOffset, out int nFrameLength))
                            {
                                // The copy is at least 1024 bytes long; only the first
                                // nFrameLength bytes are frame data.
                                byte[] oneFrame = new byte[Math.Max(1024, nFrameLength)];

                                Array.Copy(AirLinkRecvBuffer.GetBuffer(), nFrameOffset, oneFrame, 0, nFrameLength);

                                // Network-config frames are parsed and their values discarded.
                                // Other frames are tried first as dash lists and then as touch
                                // points.
                                if (!AirLinkFrame.TryParseUpNetCfgFrame(oneFrame, nFrameLength, out string strRouterIpAddress, out string strMac, out _, out int nRssi))
                                {
                                    if(AirLinkFrame.TryParseUpOnlineDashListFrame(oneFrame, nFrameLength, out var listOnlineDash))
                                    {
                                        lock (OnlineDashMapLock)
                                        {
                                            // The map is replaced by the latest list: listed
                                            // dashes are updated or added, and ids missing from
                                            // the list are removed afterwards.
                                            var existingIds = new List<ulong>();
                                            foreach (var item in OnlineDashMap)
                                                existingIds.Add(item.Key);

                                            foreach (var onlineDash in listOnlineDash)
                                            {
                                                if (OnlineDashMap.ContainsKey(onlineDash.SeriaNo))
                                                {
                                                    OnlineDashMap[onlineDash.SeriaNo] = onlineDash;
                                                    existingIds.Remove(onlineDash.SeriaNo);
                                                }
                                                else
                                                    OnlineDashMap.Add(onlineDash.SeriaNo, onlineDash);
                                            }

                                            foreach (var item in existingIds)
                                                OnlineDashMap.Remove(item);

                                            discoveryCompleted.Set();
                                        }
                                    }
                                    else if (DashFrame.TryParseUpTouchPonitFrame(oneFrame, nFrameLength, out var listTouchPoints))
                                    {
                                        // Raised on the receive thread, so handlers take their own
                                        // locks.
                                        OnTouch?.Invoke(this, listTouchPoints);
                                    }
                                }
                                nParsedTotal = nFrameOffset + nFrameLength;
                            }

                            // Compacts the buffer by dropping consumed bytes. Example: with 100
                            // bytes buffered and frames ending at 80, the last 20 bytes are kept,
                            // and the position is left at 20 so the next read appends after them.
                            if (nParsedTotal > 0)
                            {
                                var data = AirLinkRecvBuffer.ToArray();
                                AirLinkRecvBuffer.SetLength(0);
                                AirLinkRecvBuffer.Position = 0;
                                if (nParsedTotal < data.Length)
                                {
                                    AirLinkRecvBuffer.Write(data, nParsedTotal, data.Length - nParsedTotal);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                AirLinkRecvBuffer.SetLength(0);
                AirLinkRecvBuffer.Position = 0;
            }
        }

        public bool Valid => DashDeviceHandle?.IsInvalid == false && DashWinUsbHandle != IntPtr.Zero;

        public void Dispose()
        {
            disposing = true;

            // Allows up to 3000 ms for the reader to notice disposing; a pipe read may first block
            // for up to its 2000 ms timeout.
            receiveThread?.Join(3000);

            // Copied to locals because the close call takes the handles by ref and the properties
            // are get-only.
            var deviceHandle = DashDeviceHandle;
            var winUsbHandle = DashWinUsbHandle;
            UsbDevice.CloseWinUSBDevice(ref deviceHandle, ref winUsbHandle);
        }

        public bool ClearScreen(DashInfo dashInfo)
        {
            lock (writeLock)
                SimagicInterface.ClearScreen(DashWinUsbHandle, ScreenModel, dashInfo);
            return true;
        }
    }

    /// <summary>
    /// Process-wide manager that builds a SimagicWinUsbConnection from a device path when it needs
    /// one.
    /// </summary>
    public static class SimagicConnectionPool
    {
        public static readonly SharedWinUsbConnectionManager<SimagicWinUsbConnection> Instance
            = new SharedWinUsbConnectionManager<SimagicWinUsbConnection>(path => new SimagicWinUsbConnection(path));
    }
}
