/*
 * Drives a HID LED panel by splitting the mapped colors into pages of twelve LEDs, packing each
 * color channel into four bits, and writing one 20-byte report per page, optionally followed by a
 * feature report that carries two full 8-bit colors. SendLeds is the entry point: it throttles
 * calls, decides whether anything must be resent, then calls SendPage, which builds the payload
 * with GetBuffer and SetHalfByte and writes it with SendControlSequence. When a position byte is
 * configured, a background thread reads input reports and stores one encoder value, which is
 * passed to the mapper on every color lookup. A change in that value sets settingsChanged, so the
 * next SendLeds resends even an unchanged state. The poll loop and all writes stop once
 * IsConnected turns false.
 */
using LanleLio.Base;
using LanleLio.HIDInterface;
using LanleLio.Interfaces;
using LanleLio.HIDWrapper;
using LanleLio.Mapper;
using HidSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace LanleLio
{
    public class CubeControlsLedsDriverV2 : DriverBase, IDisposable, ILedButtonsDriver, IPhysicalMapperDriver
    {
        private static readonly byte CUBBIE_SET_READ_PAGE = 0x0B;
        private static readonly byte CUBBIE_TOGGLE_RGB_PAGE = 0x11;
        private static readonly byte REPORT_COMMAND = 0x02;
        private static readonly byte REPORT_LED = 0x03;

        /// <summary>
        /// Shared by every instance; GetDevice searches it for the requested vendor and product id.
        /// </summary>
        private static readonly HidDeviceList deviceList = new HidDeviceList(true);

        private HidDevice device;
        private IHIDStreamWrapper hs;
        private DateTime lastRefresh;
        /// <summary>
        /// Mapper index of the first of the two LEDs sent through the extra feature report; zero or
        /// below skips that report.
        /// </summary>
        private int extraPacketPosition;
        /// <summary>
        /// Index into each input report of the byte copied into encodersPositions[0]; the poll
        /// thread is only created when this is above zero.
        /// </summary>
        private readonly int positionByte;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return this.Mapper;
        }

        public IPhysicalMapper Mapper { get; set; }
        public Thread PollThread { get;}
        /// <summary>
        /// Number of twelve-LED pages written per refresh; the default of 4 covers LEDs 0 to 47.
        /// </summary>
        byte CUBBIE_LED_MAX_PAGE = 4;
        /// <summary>
        /// Only slot 0 is ever written, and only by the poll thread; -1 means no matching report
        /// has been read yet.
        /// </summary>
        int[] encodersPositions = new int[] { -1, -1, -1, -1 };
        /// <summary>
        /// Starts true so the first SendLeds writes even if the comparer reports no change.
        /// </summary>
        private bool settingsChanged = true;

        private CubeControlsLedsDriverV2(HidDevice device, IPhysicalMapper mapper, int extraPacketPosition, int cUBBIE_LED_MAX_PAGE = 4, int positionByte = 0)
        {
            this.device = device;
            this.Mapper = mapper;
            this.extraPacketPosition = extraPacketPosition;
            this.positionByte = positionByte;
            CUBBIE_LED_MAX_PAGE = (byte)cUBBIE_LED_MAX_PAGE;
            // IsConnected reflects only whether the stream opened; the poll thread below still
            // starts on failure, but its loop exits at once.
            if (device.TryOpenWrapper(out this.hs))
            {
                IsConnected = true;
            }
            else
            {
                IsConnected = false;
            }

            if (positionByte > 0)
            {
                PollThread = new Thread(PollData);
                PollThread.Start();
            }
        }
        /// <summary>
        /// Runs on PollThread until IsConnected is false. It only uses reports whose first byte is
        /// 1 and that are long enough to hold positionByte. Timeouts are ignored and the read is
        /// repeated.
        /// </summary>
        private void PollData()
        {
            byte[] result = null;
            while (IsConnected)
            {
                try
                {
                    result = hs.Read(new byte[64]);
                    if (result != null && result.Length > positionByte && result[0] == 1)
                    {
                        var newValue = result[positionByte];
                        if (encodersPositions[0] != newValue)
                        {
                            encodersPositions[0] = newValue;
                            this.SettingsChanged();
                        }
                    }
                }
                catch (TimeoutException)
                {
                }
                catch (Exception)
                {
                    // Any other read failure means the device is gone; the loop ends here.
                    IsConnected = false;
                }
            }
        }

        public static ILedDriverBase GetDevice(IPhysicalMapper mapper, int pid, int extraPacketPosition = -1, int cUBBIE_LED_MAX_PAGE = 4, int vendorID = 0xC872, int positionByte1 = -1)
        {
            // Takes the first match only and returns null when there is none, so callers must
            // handle a missing device.
            var hidDevice = deviceList.GetHidDevices(vendorID, pid, new List<HidMock>() { new HidMock("/test", "1234") }).FirstOrDefault();
            if (hidDevice != null)
            {
                return new CubeControlsLedsDriverV2(hidDevice, mapper, extraPacketPosition, cUBBIE_LED_MAX_PAGE, positionByte1);
            }
            return null;
        }

        public void Clear()
        {
            // Forced, so it bypasses both the 30 ms throttle and the change check.
            SendLeds(LedDeviceState.CreateEmpty(), true);
        }

        public void Dispose()
        {
            // Clearing the flag first lets PollData's loop end after its current read.
            this.IsConnected = false;
            this.hs?.Close();
            this.hs?.Dispose();
        }

        public void SettingsChanged()
        {
            this.settingsChanged = true;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            // lastRefresh starts at DateTime.MinValue, so the first call is never throttled; later
            // unforced calls within 30 ms return false without touching the comparer.
            var d = (DateTime.Now - lastRefresh).TotalMilliseconds;
            if (!forceRefresh && d < 30)
            {
                return false;
            }

            // A pending settings change forces a resend even for an identical state, for example
            // after the encoder position moves.
            if (stateComparer.HasChanged(state) || forceRefresh || this.settingsChanged)
            {
                this.settingsChanged = false;
                // Page 2 is skipped here and written after all other pages; it is sent even when
                // CUBBIE_LED_MAX_PAGE is 2 or less.
                for (var a = 0; a < CUBBIE_LED_MAX_PAGE; a++)
                {
                    if (a != 2)
                    {
                        this.SendPage(state, a);
                    }
                }
                this.SendPage(state, 2);
                // The two extra LEDs are mapper indices extraPacketPosition and
                // extraPacketPosition + 1.
                if (extraPacketPosition > 0)
                {
                    this.SendExtraRGBFeature(device, this.Mapper.GetColor(extraPacketPosition, state, encodersPositions), this.Mapper.GetColor(extraPacketPosition + 1, state, encodersPositions));
                }
                // Recorded only after all pages are written, so the next comparison is against
                // what was sent.
                stateComparer.SetLastState(state);
                lastRefresh = DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Packs LEDs startLed to endLed - 1 into 18 bytes at three half-bytes per LED; twelve LEDs
        /// exactly fill the array.
        /// </summary>
        private byte[] GetBuffer(LedDeviceState state, int startLed, int endLed)
        {
            int ledsCount = 0;
            byte[] buffer = new byte[18];
            for (int ledPos = startLed; ledPos < endLed; ledPos++)
            {
                var color = this.Mapper.GetColor(ledPos, state, encodersPositions);
                SetHalfByte(ref buffer, ledsCount * 3, color.R);
                SetHalfByte(ref buffer, ledsCount * 3 + 1, color.G);
                SetHalfByte(ref buffer, ledsCount * 3 + 2, color.B);
                ledsCount++;
            }
            return buffer;
        }

        /// <summary>
        /// Feature report layout: command id, toggle page id, a zero byte, then the two colors as
        /// RGB triples, with the remaining bytes left at zero. Errors are logged and leave
        /// IsConnected unchanged.
        /// </summary>
        private void SendExtraRGBFeature(HidDevice device, Color color1, Color color2)
        {
            if (IsConnected)
            {
                try
                {
                    byte[] buffer = new byte[20];
                    buffer[0] = REPORT_COMMAND;
                    buffer[1] = CUBBIE_TOGGLE_RGB_PAGE;
                    buffer[2] = 0;
                    buffer[3] = color1.R;
                    buffer[4] = color1.G;
                    buffer[5] = color1.B;
                    buffer[6] = color2.R;
                    buffer[7] = color2.G;
                    buffer[8] = color2.B;
                    this.hs.SetFeature(buffer, 0, buffer.Length);
                }
                catch(Exception ex)
                {
                    SimHub.Logging.Current.Error(ex);
                }
            }
        }
        /// <summary>
        /// Lays out the report id, the packet id and up to 18 payload bytes in a 20-byte report. A
        /// failed write disposes the stream and sets IsConnected false, which turns later calls
        /// into no-ops.
        /// </summary>
        private void SendControlSequence(HidDevice device, byte reportId, byte packetId, byte[] data)
        {
            if (IsConnected)
            {
                try
                {
                    var buf = new byte[20];
                    buf[0] = reportId;
                    buf[1] = packetId;
                    Array.Copy(data, 0, buf, 2, data.Length);
                    hs.Write(buf);
                }
                catch
                {
                    this.hs.Dispose();
                    this.hs = null;
                    IsConnected = false;
                }
            }
        }

        private void SendPage(LedDeviceState state, int b)
        {
            // Page b covers LEDs 12b to 12b + 11; for example, page 3 is LEDs 36 to 47, and its
            // page number becomes the packet id.
            byte[] data = this.GetBuffer(state, b * 12, (b + 1) * 12);
            SendControlSequence(device, REPORT_LED, (byte)b, data);
        }

        /// <summary>
        /// Keeps only the top four bits of value. An even idx fills the low nibble of byte idx/2
        /// and an odd idx fills the high nibble. For example, R = 0xAB at idx 0 and G = 0xCD at idx
        /// 1 give byte 0 = 0x0A | 0xC0 = 0xCA. Because it ORs into the byte, the target must start
        /// zeroed, as GetBuffer's fresh array does.
        /// </summary>
        private void SetHalfByte(ref byte[] target, int idx, Byte value)
        {
            int arr = idx / 2;
            if ((idx % 2) == 0) // low part
                target[arr] |= (Byte)(value >> 4);
            else // high part
                target[arr] |= (Byte)(value & 0xF0);
        }
    }
}
