/*
 * Drives the LEDs of a HID device taken from the command-interface candidates of
 * SimagicBaseWheelDriver. The constructor opens the stream, caches the PID, the LED count and a
 * lock keyed on the device path, then sends a take-control report. SendLeds sends take-control
 * again and then the frame, on a background task, as one report per 41 LEDs. Each colour channel
 * is scaled by brightness and packed into a 4-bit nibble. Every report goes through WriteReport,
 * which holds the lock and sleeps 5 ms. Dispose sends release-control before closing.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanleLio.Base;
using LanleLio.HIDWrapper;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using SimHub;

namespace LanleLio
{
    public class SimagicBaseDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        private const int SimagicVid = 0x3670;
        /// <summary>
        /// Every report starts with FixedHeader. Byte 1 ORs ControllerSimHub with a command, so
        /// take/release control is 0x48 and LED packets are 0x44 for the first packet and 0x45 for
        /// the second.
        /// </summary>
        private const byte FixedHeader = 0x80;
        private const byte ControllerSimHub = 0x40;
        private const byte CommandControl = 0x08;
        private const byte CommandLight1 = 0x04;
        private const int BaseUsagePage = 0xff00;
        private const int BaseUsage = 0x0001;
        /// <summary>
        /// 41 LEDs × 3 nibbles = 123 nibbles. They fill the 62 bytes after the two header bytes,
        /// and the high nibble of the last byte stays zero.
        /// </summary>
        private const int LedsPerPacket = 41;
        private const int UsbFrameIntervalMs = 5;
        private const double MinimumBaseBrightness = 0.2;
        private readonly IPhysicalMapper mapper;
        private readonly int pid;
        private readonly int totalLedCount;
        /// <summary>
        /// One object per device path, from SimagicBaseHidWriteLock. All code locking it writes its
        /// reports one at a time.
        /// </summary>
        private readonly object writeLock;
        private readonly byte[] reportBuffer = new byte[64];
        private IHIDStreamWrapper hidStream;
        private Task refreshTask;
        /// <summary>
        /// If the stream can't be opened, the constructor returns early with IsConnected false, and
        /// GetDevice disposes the instance and tries the next candidate. totalLedCount is fixed
        /// here, so later changes to the mapper's count are not picked up.
        /// </summary>
        private SimagicBaseDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpenWrapper(out hidStream))
            {
                IsConnected = false;
                return;
            }
            hidStream.ReadTimeout = 100;
            hidStream.WriteTimeout = 100;
            this.mapper = mapper;
            pid = device.ProductID;
            // Negative counts become 0, and then SendLedPackets sends no packets.
            totalLedCount = Math.Max(0, mapper.GetPhysicalLedCount() ?? 0);
            writeLock = SimagicBaseHidWriteLock.GetLock(device);
            SerialNumber = SerialNumbersStore.GetSerialNumberSafe(device);
            // The BCD release number as four hex digits; for example, 0x0123 gives "0123".
            FirmwareVersion = device.ReleaseNumberBcd.ToString("X4");
            // Take-control is sent before any frame. An exception here escapes the constructor and
            // is logged by GetDevice.
            TakeControl();
        }

        /// <summary>
        /// Returns the first candidate that opens, or null. Constructor exceptions are logged and
        /// the next candidate is tried.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper)
        {
            foreach (var device in SimagicBaseWheelDriver.GetBaseCommandHidCandidates())
            {
                try
                {
                    var driver = new SimagicBaseDriver(device, mapper);
                    if (driver.IsConnected)
                        return driver;

                    driver.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Could not open Simagic base driver");
                    Logging.Current.Error(ex.ToString());
                }
            }

            return null;
        }

        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (!stateComparer.HasChanged(state) && !forceRefresh)
                    return false;

                var started = false;
                // The field is read once into a local, so the status checks all look at one task
                // even if the task nulls the field in the meantime.
                var runningRefresh = refreshTask;
                if (runningRefresh == null || runningRefresh.Status == TaskStatus.RanToCompletion || runningRefresh.Status == TaskStatus.Faulted)
                {
                    if (IsConnected)
                    {
                        started = true;
                        refreshTask = Task.Run(() =>
                        {
                            try
                            {
                                // Control is claimed again before each frame, which adds one
                                // report and at least 5 ms to every send.
                                TakeControl();
                                SendLedPackets(state);
                            }
                            catch (Exception ex)
                            {
                                Logging.Current.Error("Device connection lost (SimagicBaseDriver)");
                                Logging.Current.Error(ex.ToString());
                                IsConnected = false;
                            }
                            finally
                            {
                                refreshTask = null;
                            }
                        });
                    }
                }

                // When the send was skipped because one was still running, the state is not
                // recorded, so the next call sends it again.
                if (!started)
                    return false;
                stateComparer.SetLastState(state);
                return true;
            }
            catch
            {
                IsConnected = false;
                return false;
            }
        }

        private void SendLedPackets(LedDeviceState state)
        {
            // For example, 100 LEDs give ceil(100/41) = 3 packets of 41, 41 and 18 LEDs, with
            // commands 0x44, 0x45 and 0x46.
            var packetCount = (int)Math.Ceiling(totalLedCount / (double)LedsPerPacket);
            var brightness = Math.Max(0d, Math.Min(1d, state.RpmBrightness));
            // A clamped brightness of 0.5 becomes 0.2 + 0.8 × 0.5 = 0.6. Any value above zero is
            // raised to at least 0.2, and zero stays 0, so the LEDs go dark.
            var baseBrightness = brightness == 0d ? 0d : MinimumBaseBrightness + ((1d - MinimumBaseBrightness) * brightness);
            for (var packetIndex = 0; packetIndex < packetCount; packetIndex++)
            {
                var firstLed = packetIndex * LedsPerPacket;
                var ledCount = Math.Min(LedsPerPacket, totalLedCount - firstLed);
                // PrepareReport zeroes the buffer, so in a short last packet the nibbles after the
                // final LED are sent as 0.
                PrepareReport((byte)(ControllerSimHub | (CommandLight1 + packetIndex)));
                var offset = 2;
                // nibble counts across all channels in the packet. LED i's red, green and blue go
                // to nibbles 3i, 3i+1 and 3i+2, starting at byte 2.
                var nibble = 0;
                for (var i = 0; i < ledCount; i++)
                {
                    var ledIndex = firstLed + i;
                    Color color = mapper.GetColor(ledIndex, state, true);
                    WriteNibble(reportBuffer, offset, nibble++, ToLedNibble(color.R, baseBrightness));
                    WriteNibble(reportBuffer, offset, nibble++, ToLedNibble(color.G, baseBrightness));
                    WriteNibble(reportBuffer, offset, nibble++, ToLedNibble(color.B, baseBrightness));
                }
                WriteReport();
            }
        }

        private void TakeControl()
        {
            SendControl(true);
        }
        private void ReleaseControl()
        {
            SendControl(false);
        }

        /// <summary>
        /// Layout: header, command, PID little-endian at bytes 2-3, the fixed VID at bytes 4-5,
        /// then 1 to take or 0 to release control. The rest stays zero from PrepareReport.
        /// </summary>
        private void SendControl(bool enabled)
        {
            PrepareReport(ControllerSimHub | CommandControl);
            WriteUInt16(reportBuffer, 2, pid);
            WriteUInt16(reportBuffer, 4, SimagicVid);
            reportBuffer[6] = (byte)(enabled ? 1 : 0);
            reportBuffer[7] = 0;
            WriteReport();
        }

        /// <summary>
        /// The 5 ms sleep happens inside the lock. Reports to one device path from any holder of
        /// this lock are therefore at least 5 ms apart.
        /// </summary>
        private void WriteReport()
        {
            lock (writeLock)
            {
                hidStream.Write(reportBuffer);
                Thread.Sleep(UsbFrameIntervalMs);
            }
        }

        /// <summary>
        /// Clears the whole buffer first, so nibble writes, which keep the other half of each byte,
        /// start from zeros.
        /// </summary>
        private void PrepareReport(byte command)
        {
            Array.Clear(reportBuffer, 0, reportBuffer.Length);
            reportBuffer[0] = FixedHeader;
            reportBuffer[1] = command;
        }

        /// <summary>
        /// Even nibble indexes go in the low four bits of their byte and odd ones in the high four
        /// bits, leaving the other half untouched. For example, index 5 with offset 2 writes the
        /// high nibble of byte 4.
        /// </summary>
        private static void WriteNibble(byte[] buffer, int offset, int nibbleIndex, byte value)
        {
            int byteIndex = offset + (nibbleIndex / 2);
            if ((nibbleIndex & 1) == 0)
            {
                buffer[byteIndex] = (byte)((buffer[byteIndex] & 0xF0) | (value & 0x0F));
            }
            else
            {
                buffer[byteIndex] = (byte)((buffer[byteIndex] & 0x0F) | ((value & 0x0F) << 4));
            }
        }

        /// <summary>
        /// Scales the 0-255 channel and keeps its top four bits. For example, 200 at brightness 0.6
        /// gives 120, which shifts down to 7.
        /// </summary>
        private static byte ToLedNibble(byte value, double brightness)
        {
            return (byte)((int)(value * brightness) >> 4);
        }

        /// <summary>
        /// Low byte first (little-endian); for example, 0x3670 writes 0x70, then 0x36.
        /// </summary>
        private static void WriteUInt16(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value & 0xFF);
            buffer[offset + 1] = (byte)((value >> 8) & 0xFF);
        }

        /// <summary>
        /// Release-control is tried only when a stream exists. Any error from it is swallowed so
        /// the stream is still closed.
        /// </summary>
        public void Dispose()
        {
            refreshTask?.Wait(2000);
            try
            {
                if (hidStream != null)
                    ReleaseControl();
            }
            catch { }
            IsConnected = false;
            hidStream?.Close();
            hidStream?.Dispose();
        }

        /// <summary>
        /// Waits for a running frame so the forced empty frame isn't skipped, then waits again so
        /// it is written before Clear returns.
        /// </summary>
        public void Clear()
        {
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
