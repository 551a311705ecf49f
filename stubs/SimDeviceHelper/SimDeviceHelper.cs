// Stand-in for the wheel maker's SimDeviceHelper library (namespace Simagic): WinUSB access to a dash screen and the
// frames that switch and colour its LEDs. Written from its callers in SimHub.BitmapDisplay.Altavia; the frames use
// the framing of the dash protocol in 049's SimSDK (55 AA, length, index, addresses 52 51, group, command, payload,
// 16-bit sum, AA 55).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Simagic
{
    public static class SimDeviceHelper
    {
        private const byte LedGroup = 0x01;
        private const byte LedCommand = 0x05;
        private const int LedsPerFrame = 13;

        /// <summary>
        /// The frame that gives SimHub (true) or the dash (false) control of the LEDs.
        /// </summary>
        public static byte[] simGenSimhubLedCtrlToggleFrameForDash(bool simhubControl)
        {
            var payload = new List<byte> { 0xF0, 0, 0, 0, 0, 0, 0xEC, 0x02, (byte)(simhubControl ? 0x01 : 0x02) };
            payload.AddRange(Enumerable.Repeat((byte)0, 64 - payload.Count));
            return PackFrame(payload.ToArray(), LedGroup, LedCommand);
        }

        /// <summary>
        /// The colours of the given LEDs, 13 LEDs a frame; nothing when the lists differ in length.
        /// </summary>
        public static List<byte[]> simGenLedCtrlFrameForDash(List<byte> ledIndexes, List<Color> colors)
        {
            var frames = new List<byte[]>();
            if (ledIndexes.Count == 0 || ledIndexes.Count != colors.Count)
                return frames;
            for (int offset = 0; offset < ledIndexes.Count; offset += LedsPerFrame)
            {
                var count = Math.Min(LedsPerFrame, ledIndexes.Count - offset);
                var payload = new List<byte> { 0xF0, 0, 0, 0, 0, 0, 0xEC, 0x03, (byte)count };
                for (int i = offset; i < offset + count; i++)
                {
                    payload.Add(ledIndexes[i]);
                    payload.Add(colors[i].R);
                    payload.Add(colors[i].G);
                    payload.Add(colors[i].B);
                }
                payload.AddRange(Enumerable.Repeat((byte)0, 64 - payload.Count % 64));
                frames.Add(PackFrame(payload.ToArray(), LedGroup, LedCommand));
            }
            return frames;
        }

        private static byte[] PackFrame(byte[] payload, byte group, byte command)
        {
            var length = (ushort)(payload.Length + 12);
            var frame = new List<byte> { 0x55, 0xAA, (byte)(length >> 8), (byte)length, 0, 0, 0, 0, 0x52, 0x51, group, command };
            frame.AddRange(payload);
            var sum = (ushort)frame.Sum(b => b);
            frame.Add((byte)(sum >> 8));
            frame.Add((byte)sum);
            frame.Add(0xAA);
            frame.Add(0x55);
            return frame.ToArray();
        }

        /// <summary>
        /// A WinUSB device opened by its interface path.
        /// </summary>
        public static class UsbDevice
        {
            private const uint GENERIC_READ = 0x80000000;
            private const uint GENERIC_WRITE = 0x40000000;
            private const uint FILE_SHARE_READ_WRITE = 0x3;
            private const uint OPEN_EXISTING = 3;
            private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
            private const uint PIPE_TRANSFER_TIMEOUT = 0x03;
            private const uint RAW_IO = 0x07;

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

            [DllImport("winusb.dll", SetLastError = true)]
            private static extern bool WinUsb_Initialize(SafeFileHandle deviceHandle, out IntPtr interfaceHandle);

            [DllImport("winusb.dll", SetLastError = true)]
            private static extern bool WinUsb_Free(IntPtr interfaceHandle);

            [DllImport("winusb.dll", SetLastError = true)]
            private static extern bool WinUsb_SetPipePolicy(IntPtr interfaceHandle, byte pipeId, uint policyType, uint valueLength, ref uint value);

            [DllImport("winusb.dll", SetLastError = true)]
            private static extern bool WinUsb_WritePipe(IntPtr interfaceHandle, byte pipeId, byte[] buffer, uint length, out uint transferred, IntPtr overlapped);

            [DllImport("winusb.dll", SetLastError = true)]
            private static extern bool WinUsb_ReadPipe(IntPtr interfaceHandle, byte pipeId, byte[] buffer, uint length, out uint transferred, IntPtr overlapped);

            /// <summary>
            /// Opens the device and its WinUSB interface; false (and nothing open) when either fails.
            /// </summary>
            public static bool OpenWinUSBDevice(string devicePath, ref SafeFileHandle deviceHandle, ref IntPtr winUsbHandle)
            {
                try
                {
                    deviceHandle = CreateFile(devicePath, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                    if (deviceHandle.IsInvalid || !WinUsb_Initialize(deviceHandle, out winUsbHandle))
                    {
                        CloseWinUSBDevice(ref deviceHandle, ref winUsbHandle);
                        return false;
                    }
                    return true;
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    // No WinUSB on this system: no device can be opened.
                    return false;
                }
            }

            public static void CloseWinUSBDevice(ref SafeFileHandle deviceHandle, ref IntPtr winUsbHandle)
            {
                if (winUsbHandle != IntPtr.Zero)
                    WinUsb_Free(winUsbHandle);
                winUsbHandle = IntPtr.Zero;
                deviceHandle?.Dispose();
                deviceHandle = null;
            }

            /// <summary>
            /// Sets the pipe's transfer timeout (ms) and raw I/O; returns the timeout the pipe took.
            /// </summary>
            public static bool SetPipePolicy(IntPtr winUsbHandle, byte pipeId, uint timeoutMs, uint rawIo, uint autoClearStall, out uint appliedTimeoutMs)
            {
                appliedTimeoutMs = timeoutMs;
                var raw = rawIo;
                var ok = WinUsb_SetPipePolicy(winUsbHandle, pipeId, PIPE_TRANSFER_TIMEOUT, 4, ref appliedTimeoutMs);
                return WinUsb_SetPipePolicy(winUsbHandle, pipeId, RAW_IO, 1, ref raw) && ok;
            }

            public static bool WritePipe(IntPtr winUsbHandle, byte pipeId, byte[] data)
            {
                return WinUsb_WritePipe(winUsbHandle, pipeId, data, (uint)data.Length, out var written, IntPtr.Zero) && written == data.Length;
            }

            /// <summary>
            /// The bytes read before the timeout, or null when nothing came.
            /// </summary>
            public static byte[] ReadPipe(IntPtr winUsbHandle, byte pipeId, int timeoutMs)
            {
                var timeout = (uint)timeoutMs;
                WinUsb_SetPipePolicy(winUsbHandle, pipeId, PIPE_TRANSFER_TIMEOUT, 4, ref timeout);
                var buffer = new byte[64 * 1024];
                if (!WinUsb_ReadPipe(winUsbHandle, pipeId, buffer, (uint)buffer.Length, out var read, IntPtr.Zero) || read == 0)
                    return null;
                Array.Resize(ref buffer, (int)read);
                return buffer;
            }
        }
    }

    /// <summary>
    /// Direct WinUSB calls the displays need beside SimDeviceHelper.
    /// </summary>
    public static class WinUSBHelper
    {
        /// <summary>
        /// Ends any transfer pending on the pipe, so a blocked ReadPipe returns.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_AbortPipe(IntPtr interfaceHandle, byte pipeId);
    }
}
