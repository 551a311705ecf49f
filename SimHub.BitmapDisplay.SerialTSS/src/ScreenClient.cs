/*
 * Drives a serial-attached display of 320 by 480 pixels by writing six-byte command frames and raw
 * pixel streams to a COM port. GetDeviceSerialPort finds candidate ports by querying Windows
 * Management Instrumentation for port devices whose ID contains PID_5722, and caches the answer
 * until the set of port names changes. A ScreenClient opens its port in the constructor. Every
 * control or drawing method then goes through SendReg, which packs a rectangle or value and a
 * command code into commandBuffer. Pixel data follows a DISPLAY_BITMAP frame and is streamed
 * through the shared bitmapBuffer in chunks of at most one display row.
 */
using System;
using System.Linq;
using System.Management;
using System.Collections.Generic;
using System.IO.Ports;
using SimHub.BitmapDisplay.Core;
using System.Drawing;

namespace SimHub.BitmapDisplay.SerialTSS
{
    public class ScreenClient
    {
        public static readonly int DISPLAY_HEIGHT = 480;
        public static readonly int DISPLAY_WIDTH = 320;

        /// <summary>
        /// Command codes, sent by SendReg as the sixth byte of each frame.
        /// </summary>
        enum Command : int
        {
            RESET = 101,
            CLEAR = 102,
            SCREEN_OFF = 108,
            SCREEN_ON = 109,
            SET_BRIGHTNESS = 110,
            DISPLAY_BITMAP = 0xc5
        };

        private SerialPort SerialPort;

        /// <summary>
        /// Holds the comma-joined port names from the last scan. A new scan runs only when this
        /// string differs; otherwise lastRes is returned. Both fields are static, so all clients
        /// share one cache.
        /// </summary>
        static string LastComList = null;
        static List<string> lastRes = new List<string>();
        public static List<string> GetDeviceSerialPort()
        {
            var current = String.Join(",", SerialPort.GetPortNames());
            char[] charsToTrim = { '(', ')' };

            if (LastComList != current)
            {
                var res = new List<string>();
                try
                {
                    using (var searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\""))
                    {
                        var names = searcher.Get().Cast<ManagementObject>().Select(item =>
                        {
                            using (item)
                            {
                                // Builds "Caption - DeviceID". The split below expects the COM
                                // name to appear in parentheses inside the caption.
                                return item["Caption"].ToString() + " - " + item["deviceid"].ToString();
                            }
                        }).ToList();

                        foreach (string name in names)
                        {
                            // Splitting on both parentheses makes p[1] the text inside the first
                            // pair and p[2] everything after it, including the device ID. For
                            // "Serial (COM4) - USB\VID_1&PID_5722\0", p[1] is "COM4" and p[2]
                            // contains PID_5722. Entries without parentheses, or with text shorter
                            // than three characters inside them, throw and are logged and skipped.
                            var p = name.Split(charsToTrim);

                            try
                            {
                                if ("COM" == p[1].Substring(0, 3) && p[2].Contains("PID_5722"))  // TSS
                                {
                                    res.Add(p[1]);
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.Current.Error(e.ToString());
                            }
                        }
                    }

                    // Replaced only after the whole query succeeds. If the query throws, the
                    // previous result stays, but LastComList is still updated below, so the same
                    // port list is not scanned again.
                    lastRes = res;
                }
                catch (Exception)
                {
                }

                LastComList = current;
            }

            return lastRes;
        }

        /// <summary>
        /// Holds one display row at two bytes per pixel (640 bytes), which matches the port's write
        /// buffer size set in the constructor.
        /// </summary>
        byte[] bitmapBuffer = new byte[DISPLAY_WIDTH * 2];
        /// <summary>
        /// Five bytes of packed coordinates plus one command byte, filled by SendReg.
        /// </summary>
        byte[] commandBuffer = new byte[6];

        public ScreenClient(string serialPort)
        {
            // The port is opened at once at 115200 baud with RTS and DTR raised. If Open throws,
            // Close releases what it can and the exception is rethrown, so the caller never gets a
            // half-open client.
            SerialPort = new SerialPort(serialPort, 115200);
            SerialPort.WriteBufferSize = DISPLAY_WIDTH * 2;
            SerialPort.RtsEnable = true;
            SerialPort.DtrEnable = true;
            try
            {
                this.SerialPort.Open();
            }
            catch
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Errors while closing are swallowed, so Close can be called from failure paths and more
        /// than once.
        /// </summary>
        public void Close()
        {
            try
            {
                if (SerialPort?.IsOpen ?? false)
                {
                    SerialPort.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Clear display
        /// </summary>
        public void Clear()
        {
            FillArea(Color.Black, 0, 0, DISPLAY_WIDTH, DISPLAY_HEIGHT);
        }

        public void FillArea(Color color, int x, int y, int width, int height)
        {
            int i = 0;
            // End coordinates are inclusive, so a 320 by 480 fill at 0,0 sends the area 0,0 to
            // 319,479.
            SendReg(Command.DISPLAY_BITMAP, x, y, x + width - 1, y + height - 1);
            for (int yc = 0; yc < height; yc++)
            {
                for (int xc = 0; xc < width; xc++)
                {
                    bitmapBuffer[i * 2] = 0;
                    bitmapBuffer[i * 2 + 1] = 0;
                    i++;
                }
                // The check sits after each row; rows narrower than the display are buffered until
                // the next row would no longer fit in the one-row buffer.
                if (i + width > DISPLAY_WIDTH)
                {
                    SerialPort.Write(bitmapBuffer, 0, i * 2);
                    i = 0;
                }
            }

            // Sends whatever rows are still buffered after the last in-loop flush.
            if (i > 0)
            {
                SerialPort.Write(bitmapBuffer, 0, i * 2);
                i = 0;
            }
        }

        /// <summary>
        /// reset display
        /// </summary>
        public void Reset()
        {
            SendReg(Command.RESET);
        }

        /// <summary>
        ///     Turn the display off.
        /// </summary>
        public void ScreenOff()
        {
            SendReg(Command.SCREEN_OFF);
        }

        /// <summary>
        ///     Turn the display on.
        /// </summary>
        public void ScreenOn()
        {
            SendReg(Command.SCREEN_ON);
        }

        /// <summary>
        ///     Sets the brightness level of the display.
        /// </summary>
        public void SetBrightness(int level)
        {
            // Clamps the level to 0–255. The level travels in SendReg's x field, so it lands in
            // the top bits of bytes 0 and 1: 200 gives 50 and 0.
            level = Math.Max(Math.Min(255, level), 0);
            SendReg(Command.SET_BRIGHTNESS, level);
        }

        void SendReg(Command command)
        {
            // Control commands carry no area, so all four coordinate fields are zero.
            SendReg(command, 0, 0, 0, 0);
        }

        /// <summary>
        /// Packs x, y, ex and ey into bytes 0 to 4 as four 10-bit fields, most significant bits
        /// first. Values must stay within 0–1023, or their high bits spill into the neighbouring
        /// field or are cut off. For 0, 0, 319, 479 the bytes are 0, 0, 4, 253, 223.
        /// </summary>
        void SendReg(Command command, int x, int y = 0, int ex = 0, int ey = 0)
        {
            commandBuffer[0] = (byte)(x >> 2);
            commandBuffer[1] = (byte)(((x & 0x03) << 6) + (y >> 4));
            commandBuffer[2] = (byte)(((y & 0x0f) << 4) + (ex >> 6));
            commandBuffer[3] = (byte)(((ex & 0x3F) << 2) + (ey >> 8));
            commandBuffer[4] = (byte)((ey) & 0xff);
            commandBuffer[5] = (byte)command; // COMMAND

            SerialPort.Write(commandBuffer, 0, commandBuffer.Length);
        }

        /// <summary>
        /// Copies width*height pixels of two bytes each from sendBuffer, row after row. sendBuffer
        /// must therefore hold at least width*height*2 bytes with no row padding.
        /// </summary>
        internal void SendRawPixels(byte[] sendBuffer, short x, short y, short width, short height)
        {
            int i = 0;
            int n = 0;
            SendReg(Command.DISPLAY_BITMAP, x, y, x + width - 1, y + height - 1);


            for (int yc = 0; yc < height; yc++)
            {
                for (int xc = 0; xc < width; xc++)
                {
                    bitmapBuffer[i * 2] = sendBuffer[n * 2];
                    bitmapBuffer[i * 2 + 1] = sendBuffer[n * 2 + 1];
                    n++;
                    i++;
                    // Unlike FillArea, this loop flushes whenever bitmapBuffer holds 320 pixels,
                    // regardless of row boundaries.
                    if (i >= DISPLAY_WIDTH)
                    {
                        SerialPort.Write(bitmapBuffer, 0, i * 2);
                        i = 0;
                    }
                }
            }
            if (i > 0)
            {
                SerialPort.Write(bitmapBuffer, 0, i * 2);
                i = 0;
            }
        }
    }
}
