/*
 * Drives a HID character display by wrapping escape sequences and text in 32-byte output reports.
 * GetDevice opens the first device with the expected vendor id, product id and a 33-byte output
 * report length, then sets the charset and clears the screen before returning the driver. Every
 * command goes through SendControlSequence except Reset, which writes its own report. Any write
 * failure sets IsConnected false, and later commands then do nothing.
 */
using LanleLio.HIDInterface;
using System;
using System.Linq;
using System.Text;

namespace LanleLio
{
    public class LanleLio : IDisposable
    {
        private HIDDevice device;

        private static byte[][] CURSORTOLINEMESSAGE = new byte[][] {
            new byte[] {0x1b, 0x5B,0x31, 0x3b,0x31, 0x48 },
            new byte[] {0x1b, 0x5B,0x32, 0x3b,0x31, 0x48 },
        };

        /// <summary>
        /// Report layout: byte 0 is 2, byte 1 stays 0, byte 2 is the payload length, and the
        /// payload starts at byte 3, so at most 29 payload bytes fit.
        /// </summary>
        private void SendControlSequence(HIDDevice device, byte[] data)
        {
            if (IsConnected)
            {
                try
                {
                    var buf = new byte[32];
                    buf[0] = 0x2;
                    buf[2] = (byte)data.Length;
                    Array.Copy(data, 0, buf, 3, data.Length);
                    device.write(buf);
                }
                catch
                {
                    IsConnected = false;
                }
            }
        }

        public void SetCharset(byte chrset)
        {
            SendControlSequence(device, new byte[] { 0x1b, 0x52, chrset });
        }

        public void ClearScreen()
        {
            SendControlSequence(device, new byte[] { 0x1b, 0x5B, 0x32, 0x4A });
        }

        /// <summary>
        /// Only the low eight bits of the character are sent.
        /// </summary>
        public void PrintChar(char chr)
        {
            SendControlSequence(device, new byte[] { (byte)chr });
        }

        public void Reset()
        {
            if (IsConnected)
            {
                try
                {
                    byte[] buf = new byte[32];
                    buf[1] = 0x40;
                    device.write(buf);
                }
                catch
                {
                    IsConnected = false;
                }
            }
        }

        public void SetCursorPosition(int line)
        {
            this.SendControlSequence(device, CURSORTOLINEMESSAGE[line - 1]);
        }

        /// <summary>
        /// Encodes with code page 858 and keeps at most the first 20 bytes; any further text is
        /// dropped.
        /// </summary>
        public void Write(string msgu)
        {
            var bytes = Encoding.GetEncoding("cp858").GetBytes(msgu).Take(20).ToArray();
            this.SendControlSequence(device, bytes);
        }

        private bool isConnected = true;

        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            private set
            {
                isConnected = value;
            }
        }

        LanleLio(HIDDevice device)
        {
            this.device = device;
            this.IsConnected = true;
        }

        public static LanleLio GetDevice(int pid = 0x0200)
        {
            var device = HIDDevice.getConnectedDevices(0x0AA7, pid).Where(i => i.VID == 0x0AA7 && i.PID == pid && i.OUT_reportByteLength == 33)
                .FirstOrDefault();

            if (device != null)
            {
                var gdDevice = new HIDDevice(device.devicePath, false);
                var driver = new LanleLio(gdDevice);
                driver.SetCharset(0x31);
                driver.ClearScreen();
                return driver;
            }
            return null;
        }

        public void Dispose()
        {
            device.close();
        }
    }
}
