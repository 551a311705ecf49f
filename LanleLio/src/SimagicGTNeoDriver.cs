/*
 * Drives the LEDs of a HID device through feature reports and also reads four 12-position encoders
 * from its input reports. Construction opens the stream, starts a polling thread that runs while
 * IsConnected is true, and sends a take-control report. Every LED frame repeats that report, and
 * Dispose sends the release report if still connected. SendLeds writes 73 LED positions in chunks
 * of 13 on a background task, one task at a time, and can replace one LED per encoder ring with
 * the colors at mapper positions 73 to 76. Encoder changes and SettingsChanged set a flag that
 * forces the next frame even when the LED state is unchanged.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;

using HidSharp;
using HidSharp.Reports;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LanleLio
{
    public class SimagicGTNeoDriver : DriverBase, IDisposable, ILedButtonsDriver, ISimagicEncoders
    {
        private readonly IPhysicalMapper mapper;

        private HidSharp.HidStream hidStream;
        /// <summary>
        /// One 65-byte feature report reused for every control and LED write.
        /// </summary>
        private byte[] reportBuffer = new byte[65];
        private Task refreshTask;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return this.mapper;
        }

        /// <summary>
        /// Thread running PollData, started in the constructor.
        /// </summary>
        public Thread PollThread { get; }
        /// <summary>
        /// Added to an encoder position before taking it modulo 12, which shifts which LED in that
        /// ring is lit.
        /// </summary>
        public int AbsoluteEncodersLightsOffset { get; set; }
        public bool UseAbsoluteEncodersLights { get; set; }

        /// <summary>
        /// Last input report processed; identical reports are skipped.
        /// </summary>
        private byte[] olddata = new byte[0];

        /// <summary>
        /// Current position, 0 to 11, of each of the four encoders, or -1 until the first reading.
        /// </summary>
        private List<int> encodersPositions = new List<int> { -1, -1, -1, -1 };
        /// <summary>
        /// Starts true so the first SendLeds sends a frame regardless of state.
        /// </summary>
        private bool settingsChanged = true;

        /// <summary>
        /// Only GetDevice creates instances. A failed open returns early, with no mapper and no
        /// poll thread. If TakeControl throws, the driver is marked disconnected, which ends the
        /// poll loop, and the exception reaches GetDevice's caller.
        /// </summary>
        private SimagicGTNeoDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }
            this.mapper = mapper;

            PollThread = new Thread(PollData);
            PollThread.Start();

            try { this.TakeControl(); }
            catch { IsConnected = false; throw; }
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (this.stateComparer.HasChanged(state) || forceRefresh || this.settingsChanged)
                {
                    if (this.refreshTask == null || this.refreshTask?.Status == TaskStatus.RanToCompletion
                        || this.refreshTask?.Status == TaskStatus.Faulted)
                    {
                        if (this.IsConnected)
                        {
                            this.refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // Control is taken again before every frame.
                                    this.TakeControl();

                                    // For example, 73 positions in chunks of 13 give n = 6, and
                                    // the last chunk holds 73 - 65 = 8 LEDs.
                                    int breakSize = 0 + 13;
                                    // Only its length is used, which fixes each frame at 73
                                    // positions.
                                    var buffer = new byte[73];

                                    
                                    int n = (int)Math.Ceiling((decimal)buffer.Length / breakSize);
                                    for (int i = 0; i < n; i++)
                                    {
                                        var startIndex = i * breakSize;
                                        var dataLength = Math.Min(breakSize, buffer.Length - startIndex);

                                        int o = 0;

                                        // Each chunk has a 9-byte header whose last byte is the
                                        // LED count that follows; 9 + 13 × 4 = 61 bytes fit in the
                                        // 65-byte report.
                                        this.reportBuffer[o++] = 0xF0;
                                        this.reportBuffer[o++] = 0x00;
                                        this.reportBuffer[o++] = 0x00;
                                        this.reportBuffer[o++] = 0x00;
                                        this.reportBuffer[o++] = 0x00;
                                        this.reportBuffer[o++] = 0x00;
                                        this.reportBuffer[o++] = 0xEC;
                                        this.reportBuffer[o++] = 0x03;
                                        this.reportBuffer[o++] = (byte)dataLength; // dataSize

                                        // Zeroes the rest so a short final chunk does not carry
                                        // entries left from the previous chunk.
                                        Array.Clear(this.reportBuffer, o, this.reportBuffer.Length - o);

                                        for (int j = 0; j < dataLength; j++)
                                        {
                                            int position = j + (breakSize * i);
                                            var color = this.mapper.GetColor(position, state);

                                            if (this.UseAbsoluteEncodersLights)
                                            {
                                                // Positions 10 to 57 form four rings of 12, with
                                                // ring k starting at 10 + 12k. Example: encoder 1 at
                                                // position 5 with offset 2 gives (5 + 2) % 12 = 7,
                                                // so position 29 takes the color of mapper index 74.
                                                // An unread encoder at -1 with offset 0 gives -1 in
                                                // C#, which matches no diff.
                                                for (int k = 0; k < 4; k++)
                                                {
                                                    int diff = position - 10 - (k * 12);
                                                    if (diff >= 0 && diff < 12 && (encodersPositions[k] + this.AbsoluteEncodersLightsOffset) % 12 == diff)
                                                        color = this.mapper.GetColor(73 + k, state);
                                                }
                                            }

                                            // Each LED entry is 4 bytes: its position, then R, G
                                            // and B.
                                            this.reportBuffer[o++] = (byte)position;
                                            this.reportBuffer[o++] = color.R;
                                            this.reportBuffer[o++] = color.G;
                                            this.reportBuffer[o++] = color.B;
                                        }

                                        this.hidStream.SetFeature(this.reportBuffer);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    SimHub.Logging.Current.Error("Device connection lost (SimagicGTNeoDriver)");
                                    SimHub.Logging.Current.Error(ex.ToString());
                                    this.IsConnected = false;
                                }
                                finally
                                {
                                    this.refreshTask = null;
                                }
                            });
                        }

                        // The flag is cleared when the task is launched, not when it finishes, so
                        // an encoder change during the write sets it again.
                        this.settingsChanged = false;
                        this.stateComparer.SetLastState(state);

                        return true;
                    }
                }
            }
            catch (Exception)
            {
                this.IsConnected = false;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Uses the same 8-byte prefix as the frame reports, then the byte 0x01. ReleaseControl
        /// differs only in that last byte, which it sets to 0x00.
        /// </summary>
        private void TakeControl()
        {
            int o = 0;

            this.reportBuffer[o++] = 0xF0;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0xEC;
            this.reportBuffer[o++] = 0x02;
            this.reportBuffer[o++] = 0x01;

            this.hidStream.SetFeature(this.reportBuffer);
        }


        private void ReleaseControl()
        {
            int o = 0;

            this.reportBuffer[o++] = 0xF0;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0x00;
            this.reportBuffer[o++] = 0xEC;
            this.reportBuffer[o++] = 0x02;
            this.reportBuffer[o++] = 0x00;

            this.hidStream.SetFeature(this.reportBuffer);
        }

        /// <summary>
        /// Opens a separate stream just for this read and disposes it afterwards. The buffer length
        /// comes from the descriptor's 0xF1 feature report.
        /// </summary>
        private static byte[] GetVersion(HidDevice device)
        {
            using (var stream = device.Open())
            {
                var rb = device.GetReportDescriptor().GetReport(ReportType.Feature, 0xF1);

                var raw = new byte[rb.Length];
                raw[0] = 0xF1;
                stream.GetFeature(raw);

                // The three bytes after the report id are reversed into a 3-part
                // version compared below.
                return raw.Skip(1).Take(3).Reverse().ToArray();
            }
        }

        private static bool IsVersionAboveOrEqual(byte[] version, int v1, int v2, int v3)
        {
            // Packs three bytes into one number so versions compare in order; 1.3.8 becomes 66312
            // and 1.4.0 becomes 66560.
            int versionValue = (version[0] << 16) + (version[1] << 8) + version[2];
            int refValue = (v1 << 16) + (v2 << 8) + v3;

            return versionValue >= refValue;
        }

        /// <summary>
        /// Uses the first device with vendor 0x3670 and the given pid. A driver is returned only
        /// when its firmware version is below 1.3.8; otherwise, or when no device is found, the
        /// result is null.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid = 2053)
        {
            var device = DeviceList.Local.GetHidDevices(vendorID: 0x3670, productID: pid, serialNumber: null).FirstOrDefault();
            if (device != null)
            {
                var version = GetVersion(device);

                if (!(IsVersionAboveOrEqual(version, 1, 3, 8)))
                    return new SimagicGTNeoDriver(device, mapper)
                        {
                            SerialNumber = SerialNumbersStore.GetSerialNumberSafe(device)
                        };
            }

            return null;
        }

        private void PollData()
        {
            try
            {
                byte[] bytes = default;

                while (this.IsConnected)
                {

                    // Timeouts are retried. Other read errors escape to the outer catch, which
                    // ends polling silently.
                    try { bytes = this.hidStream.Read(); }
                    catch (TimeoutException) { continue; }

                    // Decodes only reports whose first byte is 1 and that differ from the previous
                    // report.
                    if (bytes[0] == 1 && !bytes.SequenceEqual(olddata))
                    {
                        olddata = bytes;

                        var buttons = new List<byte>();
                        // Expands the bytes from index 3 on into one entry per bit, least
                        // significant bit first, so bit b of byte 3 + m lands at index 8m + b.
                        foreach (byte b in bytes.Skip(3))
                        {
                            for (int bit = 0; bit < 8; bit++)
                                buttons.Add((byte)(((b >> bit) & 1) > 0 ? 1 : 0));
                        }


                        bool isChanging = false;

                        for (int i = 0; i < encodersPositions.Count; i++)
                        {
                            // Encoder i occupies bits 63 + 12i to 74 + 12i; encoder 2, for
                            // example, starts at 87.
                            int p = GetPosition(buttons, 63 + (i * 12));

                            // A result of -1 means no bit is set in that range, so the previous
                            // position is kept.
                            if (p >= 0)
                            {
                                encodersPositions[i] = p;
                                this.settingsChanged = true;

                                isChanging = true;
                            }
                        }

                        if (isChanging)
                            SimHub.Logging.Current.Debug("GTNeo Data " + string.Join(",", encodersPositions.Select(i => i.ToString())));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public int[] GetEncodersPositions()
        {
            return this.encodersPositions.ToArray();
        }

        /// <summary>
        /// Index of the last set bit among the 12, so when several are set the highest wins.
        /// Returns -1 if none are set or the list is too short.
        /// </summary>
        private int GetPosition(List<byte> buttons, int startIndex)
        {
            return buttons.Skip(startIndex).Take(12).ToList().LastIndexOf(0x01);
        }

        public void Dispose()
        {
            // Waits for a running frame, then sends the release report only while still connected,
            // ignoring errors. Setting IsConnected to false also ends the poll loop.
            refreshTask?.Wait(2000);

            try
            {
                if (this.IsConnected)
                    this.ReleaseControl();
            }
            catch { }

            this.IsConnected = false;
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        public void Clear()
        {
            refreshTask?.Wait(2000);
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }

        /// <summary>
        /// Forces the next SendLeds to send a frame even when the LED state is unchanged.
        /// </summary>
        public void SettingsChanged()
        {
            this.settingsChanged = true;
        }
    }
}
