/*
 * Drives a USB LED controller found by a fixed vendor and product id through LibUsbDotNet.
 * GetDevice opens the device, and the private constructor selects configuration 1 and claims
 * interface 0, setting IsConnected by whether that worked. SendLeds packs a color array into a
 * 64-byte buffer, skips the transfer when the buffer matches the last one unless forced, and
 * writes it with a control request. A failed transfer marks the driver disconnected and closes and
 * drops the device, while Dispose releases the interface and closes it.
 */
using System;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using LibUsbDotNet.LibUsb;
using System.Drawing;

namespace LanleLio
{
    public class GForceLCDProLedsDriver : IDisposable, ILedDriver
    {
        private LibUsbDevice device;
        /// <summary>
        /// Maps each of the 17 output slots to a 1-based index into the caller's color array.
        /// </summary>
        private static int[] mapping = new int[17]
        {
            3,
            2,
            1,
            15,
            16,
            17,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
            11,
            12,
            13,
            14,
        };
        /// <summary>
        /// The last buffer handed to the device, used to skip repeated identical transfers.
        /// </summary>
        byte[] oldData;

        /// <summary>
        /// Native byte comparison from the C runtime, so the change check needs msvcrt.dll to load.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "memcmp", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int memcmp(byte[] b1, byte[] b2, long count);
        public bool SendLeds(Color[] rGBLedsState, bool forceRefresh)
        {
            return SendLeds(rGBLedsState, 0, forceRefresh);
        }

        public bool SendLeds(Color[] rGBLedsState, int brightness, bool forceRefresh)
        {
            byte[] leds = new byte[64];
            // Slots are written back to front, three bytes each in B, G, R order. For example, i =
            // 0 reads mapping 3, so color index 2 lands in bytes 48 to 50, and bytes 51 to 63 stay
            // zero.
            for (int i = 0; i < 17; i++)
            {
                int kcode = mapping[i]-1;
                // A short array yields black past its end, as when Clear passes 16 colors and
                // index 16 is read.
                Color c = rGBLedsState.Length > kcode ? rGBLedsState[kcode] : Color.Black;
                leds[(16-i) * 3] = c.B;
                leds[(16 - i) * 3 + 1] = c.G;
                leds[(16 - i) * 3 + 2] = c.R;
            }
            if(!forceRefresh && oldData != null && ByteArrayCompare(oldData, leds))
            {
                return false;
            }
            var setupPacket = new UsbSetupPacket();
            // Request type 64 is a host-to-device vendor request addressed to the device.
            setupPacket.RequestType = 64;
            setupPacket.Request = 98;
            setupPacket.Length = 64;
            try
            {
                int lengthTransferred = 0;
                device.ControlTransfer(ref setupPacket, leds, 64, out lengthTransferred);
            }
            catch (Exception)
            {
                // The error is not rethrown: the device is closed and dropped, and the method
                // still records the buffer and returns true.
                IsConnected = false;
                try
                {
                    device.Close();
                }
                catch (Exception)
                {
                }
                device = null;
            }
            oldData = leds;
            return true;
        }

        private static bool ByteArrayCompare(byte[] b1, byte[] b2)
        {
            // Validate buffers are the same length.
            // This also ensures that the count does not exceed the length of either buffer.  
            return b1.Length == b2.Length && memcmp(b1, b2, b1.Length) == 0;
        }
        public static UsbDeviceFinder MyUsbFinder = new UsbDeviceFinder(0x16C0, 0x08A6);
        /// <summary>
        /// Acts only while connected, forcing a transfer of 17 default colors whose channels are
        /// all zero.
        /// </summary>
        public void Reset()
        {
            if (IsConnected)
            {
                try
                {                
                    SendLeds(new Color[17], 0, true);
                }
                catch
                {
                    IsConnected = false;
                }
            }
        }

        public bool IsConnected
        {
            get;
            private set;
        } = true;

        /// <summary>
        /// Throws on a null device. If configuration or claiming fails, the object is still built
        /// but with IsConnected false.
        /// </summary>
        private GForceLCDProLedsDriver(LibUsbDevice device)
        {
            this.device = device;
            if (device == null)
                throw new Exception("Device Not Found.");
            try
            {
                device.SetConfiguration(1);
                device.ClaimInterface(0);
            }
            catch (Exception)
            {
                IsConnected = false;
                return;
            }

            IsConnected = true;
        }

        /// <summary>
        /// Returns null when no matching device can be opened.
        /// </summary>
        public static ILedDriver GetDevice(int pid = 0x0200)
        {
            var d = UsbDevice.OpenUsbDevice(MyUsbFinder) as LibUsbDevice;
            if (d != null) {
                return new GForceLCDProLedsDriver(d);
            }
            return null;
        }

        /// <summary>
        /// Release and close errors are ignored, so disposing always ends with no device held and
        /// IsConnected false.
        /// </summary>
        public void Dispose()
        {
            if (device != null)
            {
                try
                {
                    device.ReleaseInterface(0);
                }
                catch (Exception)
                {
                }
                try
                {
                    device.Close();
                }
                catch (Exception)
                {
                }
                device = null;
            }
            IsConnected = false;
        }
        /// <summary>
        /// Forces the write so the zeroed colors go out even if they match what was last sent.
        /// </summary>
        public void Clear()
        {
            this.SendLeds(new Color[16], 20, true);
        }
    }
}
