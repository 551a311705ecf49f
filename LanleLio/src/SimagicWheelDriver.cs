/*
 * Holds Simagic USB IDs and model facts, plus a driver that lights a Simagic wheel's LEDs and
 * reads its rotary encoders over HID. The constructor opens the device, claims LED control, reads
 * the report descriptor and starts a polling thread. SendLeds then runs each refresh on a
 * background task that reclaims control and writes 13 LEDs per report. The polling thread decodes
 * encoder positions from vendor-page input values and calls SettingsChanged on any change, so the
 * next SendLeds redraws even when the LED state is unchanged. One 65-byte buffer is shared by all
 * command writes, and Dispose waits for the refresh before releasing control and closing the
 * stream.
 */
using LanleLio.Base;
using LanleLio.HIDWrapper;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using HidSharp.Reports;
using HidSharp.Reports.Input;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LanleLio
{
    public static class SimagicUsbIds
    {
        /// <summary>
        /// Same value as the literal 13936 that GetDevice enumerates with.
        /// </summary>
        public const int VendorId = 13936;

        public const int AlphaEvoProductId = 1280;
        public const int AlphaEvo2ProductId = 1281;
        public const int AlphaEvo3ProductId = 1282;
        public const int MagicDash4RkProductId = 1543;
        public const int MagicDash4AcProductId = 1544;
        public const int ZeusFormulaProductId = 2052;
        public const int GtNeoProductId = 2053;
        public const int ZeusGtProductId = 2054;
        public const int ZeusSportProductId = 2055;
        public const int NeoXProductId = 2056;
        public const int KtmXbowGt2ProductId = 2059;
        public const int AlphaLmProductId = 2060;
        public const int ValkyrieProductId = 2062;
        public const int AlphaGtProductId = 2063;
        public const int AirLinkProductId = 2820;

        public const string MagicDash4DisplayName = "Simagic MagicDash 4";
        public const string KtmXbowGt2DisplayName = "Simagic KTM X-BOW GT2";
        public const string AlphaLmDisplayName = "Simagic Alpha LM";
        public const string ValkyrieDisplayName = "Simagic Aston Martin Valkyrie";
        public const string AlphaGtDisplayName = "Simagic Alpha GT";

        /// <summary>
        /// The four models whose display has its own model name and takes HID output reports; each
        /// of them is also in BaseThroughWheelProductIds.
        /// </summary>
        public static IReadOnlyCollection<int> DedicatedWheelDisplayProductIds { get; } = Array.AsReadOnly(new[]
        {
            KtmXbowGt2ProductId,
            AlphaLmProductId,
            ValkyrieProductId,
            AlphaGtProductId
        });

        public static IReadOnlyCollection<int> BaseThroughWheelProductIds { get; } = Array.AsReadOnly(new[]
        {
            ZeusFormulaProductId,
            ZeusGtProductId,
            ZeusSportProductId,
            KtmXbowGt2ProductId,
            AlphaLmProductId,
            ValkyrieProductId,
            AlphaGtProductId
        });

        public static bool IsBaseThroughWheelProductId(int productId)
        {
            return BaseThroughWheelProductIds.Contains(productId);
        }

        /// <summary>
        /// True only for the four dedicated-display IDs; the constructor also checks that the
        /// device's descriptor declares output report 240 before using them.
        /// </summary>
        public static bool UsesHidOutputReports(int productId)
        {
            return DedicatedWheelDisplayProductIds.Contains(productId);
        }

        /// <summary>
        /// Any ID outside the four dedicated-display models, including unknown ones, is reported as
        /// the MagicDash 4.
        /// </summary>
        public static string GetDisplayModelName(int productId)
        {
            switch (productId)
            {
                case KtmXbowGt2ProductId:
                    return KtmXbowGt2DisplayName;
                case AlphaLmProductId:
                    return AlphaLmDisplayName;
                case ValkyrieProductId:
                    return ValkyrieDisplayName;
                case AlphaGtProductId:
                    return AlphaGtDisplayName;
                default:
                    return MagicDash4DisplayName;
            }
        }

        /// <summary>
        /// Only the Alpha GT gets 640 by 172; every other ID, known or not, gets 800 by 480.
        /// </summary>
        public static void GetDisplayResolution(int productId, out ushort width, out ushort height)
        {
            if (productId == AlphaGtProductId)
            {
                width = 640;
                height = 172;
                return;
            }

            width = 800;
            height = 480;
        }
    }

    public class SimagicWheelDriver : DriverBase, IDisposable, ILedButtonsDriver, ISimagicEncoders
    {
        /// <summary>
        /// Shared by TakeControl, ReleaseControl and the refresh task; each command rewrites its
        /// header in place and the whole buffer is sent.
        /// </summary>
        private byte[] reportBuffer = new byte[65];
        /// <summary>
        /// Equals the 0xF0 written to byte 0 of every command.
        /// </summary>
        private const byte HidOutputReportId = 240;
        private readonly IPhysicalMapper mapper;
        private readonly int totalLedCount;
        private readonly int[] encoderStartPositions;
        private readonly bool useHidOutputReports;
        private readonly byte[] outputReportBuffer;
        private byte[] olddata = new byte[0];
        private IHIDStreamWrapper hidStream;
        /// <summary>
        /// One slot per encoder. A slot stays -1 until polling decodes a position, and returns to
        /// -1 whenever the encoder's byte has bit 7 set.
        /// </summary>
        private List<int> encodersPositions = new List<int>() { -1, -1, -1, -1 };
        private Task refreshTask;
        public Thread PollThread { get; }
        public int AbsoluteEncodersLightsOffset { get; set; }
        public bool UseAbsoluteEncodersLights { get; set; }
        public ReportDescriptor ReportStructure { get; }
        private int WaitDelay;

        /// <summary>
        /// -2 means the vendor-page value has not been searched for yet, and -1 means the search
        /// found none. It is set once, on the first report that gets parsed.
        /// </summary>
        private int parserIndex = -2;
        private HidSharp.Reports.Input.DeviceItemInputParser _inputParser;
        /// <summary>
        /// Starts true so the first SendLeds call always schedules a refresh.
        /// </summary>
        private bool settingsChanged = true;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        private SimagicWheelDriver(HidDevice controllerDevice, IPhysicalMapper mapper, int totalLedCount, int[] encoderStartPositions, int waitDelay)
        {
            // Computed before opening the stream; it needs both a dedicated-display product ID and
            // a descriptor that declares report 240.
            useHidOutputReports = SimagicUsbIds.UsesHidOutputReports(controllerDevice.ProductID) && SupportsHidOutputReports(controllerDevice);
            // If the stream cannot be opened the constructor returns early, with no mapper, no
            // buffers and no polling thread.
            if (!controllerDevice.TryOpenWrapper(out hidStream))
            {
                IsConnected = false;
                return;
            }

            this.mapper = mapper;
            this.totalLedCount = totalLedCount;
            this.encoderStartPositions = encoderStartPositions ?? new int[0];
            if (useHidOutputReports)
            {
                // Sized to the device's largest output report; WriteReport copies that many bytes
                // out of the 65-byte reportBuffer.
                outputReportBuffer = new byte[controllerDevice.GetMaxOutputReportLength()];
            }
            WaitDelay = waitDelay;
            try
            {
                // Control is claimed before the descriptor is read. A failure here or below marks
                // the driver disconnected and rethrows out of GetDevice.
                TakeControl();

                ReportStructure = controllerDevice.GetReportDescriptor();
                _inputParser = _inputParser ?? ReportStructure.DeviceItems.FirstOrDefault().CreateDeviceItemInputParser();
                // Polling handles only reports whose first byte is 1, which matches this input
                // report ID.
                InputReport = ReportStructure.GetReport(ReportType.Input, 1);
                _inputParser = _inputParser ?? InputReport.DeviceItem.CreateDeviceItemInputParser();

            }
            catch
            {
                IsConnected = false;
                throw;
            }
            // Started last, so PollData runs only once the parser and InputReport are set.
            PollThread = new Thread(PollData);
            PollThread.Start();
        }

        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid, int totalLedCount, int[] encoderStartPositions, int waitDelay = 0, int? usagePage = null, int? usage = null, int? interfaceNumber = null)
        {
            var devices = DeviceList.Local.GetHidDevices(13936, pid).ToList();

            // Without both usagePage and usage, the device on the requested interface wins, then
            // the first device. With them, the usage match comes first, then the interface, then
            // the first device. An empty list gives null.
            var report = usagePage == null || usage == null
                ? devices.FirstOrDefault(i => interfaceNumber.HasValue && IsInterface(i, interfaceNumber.Value))
                  ?? devices.FirstOrDefault()
                : devices.FirstOrDefault(i => HidNativeHelper.IsMatching(i, usagePage.Value, usage.Value))
                  ?? devices.FirstOrDefault(i => interfaceNumber.HasValue && IsInterface(i, interfaceNumber.Value))
                  ?? devices.FirstOrDefault();

            var device = report;
            if (device != null)
                return new SimagicWheelDriver(device, mapper, totalLedCount, encoderStartPositions, waitDelay) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(device) };

            return null;
        }

        private static bool SupportsHidOutputReports(HidDevice device)
        {
            try
            {
                // Any error reading the descriptor counts as no output-report support, so writes
                // fall back to feature reports.
                return device.GetReportDescriptor()
                    .OutputReports
                    .Any(report => report.ReportID == HidOutputReportId);
            }
            catch
            {
                return false;
            }
        }

        private static bool IsInterface(HidDevice device, int interfaceNumber)
        {
            // Interface 2 gives "&mi_02", searched case-insensitively in the device path; a null
            // device or path makes the comparison false.
            var token = "&mi_" + interfaceNumber.ToString("X2");
            return device?.DevicePath?.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void Wait()
        {
            // A zero or negative delay skips sleeping, so the default WaitDelay of 0 sends packets
            // back to back.
            if (WaitDelay > 0)
            {
                Thread.Sleep(WaitDelay);
            }
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                // settingsChanged lets an encoder move or a settings change trigger a refresh even
                // when the LED state has not changed.
                if ((stateComparer.HasChanged(state) || forceRefresh || settingsChanged))
                {
                    // Only one refresh runs at a time. Because the task nulls refreshTask when it
                    // ends, the null check is what usually lets a new one start.
                    if (refreshTask == null || refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted)
                    {
                        // When disconnected nothing is scheduled, but the state is still recorded
                        // and true is returned below.
                        if (IsConnected)
                        {
                            // Cleared before the task runs, so an encoder change during this
                            // refresh sets it again and forces the next one.
                            settingsChanged = false;
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // Control is reclaimed on every refresh, before the first LED
                                    // packet.
                                    TakeControl();
                                    Wait();
                                    var ledsPerPacket = 13;
                                    var total = totalLedCount;
                                    // Ceiling division: 30 LEDs give 3 packets carrying 13, 13 and
                                    // 4 LEDs.
                                    var totalpacket = (int)Math.Ceiling((double)total / ledsPerPacket);

                                    for (int p = 0; p < totalpacket; p++)
                                    {
                                        var packetStart = p * ledsPerPacket;
                                        var packetSize = Math.Min(ledsPerPacket, total - packetStart);

                                        int j = 0;

                                        // A 9-byte header (0xF0, five zeros, 0xEC, 0x03, LED
                                        // count) is followed by 4 bytes per LED, so 13 LEDs end at
                                        // byte 61 of the 65-byte buffer.
                                        reportBuffer[j++] = 0xF0;
                                        reportBuffer[j++] = 0x00;
                                        reportBuffer[j++] = 0x00;
                                        reportBuffer[j++] = 0x00;
                                        reportBuffer[j++] = 0x00;
                                        reportBuffer[j++] = 0x00;

                                        reportBuffer[j++] = 0xEC;
                                        reportBuffer[j++] = 0x03;
                                        reportBuffer[j++] = (byte)packetSize;

                                        // clear the rest
                                        Array.Clear(reportBuffer, j, reportBuffer.Length - j);

                                        for (int i = 0; i < packetSize; i++)
                                        {
                                            // ledIndex is the LED's absolute position, and it is
                                            // also sent as the LED's byte-sized ID below.
                                            int ledIndex = i + ledsPerPacket * p;
                                            var color = mapper.GetColor(ledIndex, state);

                                            // Each encoder owns 12 LEDs from its start position,
                                            // and the one at (position + offset) mod 12 takes that
                                            // encoder's color instead. Example: start 20, position
                                            // 3 and offset 2 give zone 5, which is LED 25. The C#
                                            // remainder keeps the sign, so a position of -1 with
                                            // offset 0 gives -1 and lights no zone.
                                            if (UseAbsoluteEncodersLights)
                                            {
                                                for (int e = 0; e < encoderStartPositions.Length; e++)
                                                {
                                                    var zone = ledIndex - encoderStartPositions[e];
                                                    if (zone >= 0 && zone < 12 &&
                                                        ((encodersPositions[e] + AbsoluteEncodersLightsOffset) % 12) == zone)
                                                    {
                                                        // Encoder colors sit in the mapper's last slots, one
                                                        // per encoder: with 40 physical LEDs and 4 encoders,
                                                        // encoder 1 reads slot 37.
                                                        var encoderLedIndex = (mapper.GetPhysicalLedCount() ?? 0) - encoderStartPositions.Length + e;
                                                        color = mapper.GetColor(encoderLedIndex, state);
                                                    }
                                                }
                                            }

                                            // The index is truncated to a byte, so LEDs past 255
                                            // wrap.
                                            reportBuffer[j++] = (byte)ledIndex;
                                            reportBuffer[j++] = color.R;
                                            reportBuffer[j++] = color.G;
                                            reportBuffer[j++] = color.B;
                                        }

                                        // Goes out as an output report or a feature report, chosen
                                        // by useHidOutputReports.
                                        WriteReport();
                                        Wait();
                                    }

                                }
                                catch (Exception e)
                                {
                                    // A failed refresh stops all later scheduling, since SendLeds
                                    // checks IsConnected first.
                                    Current.Error("Device connection lost (SimagicGTNeoDriver)");
                                    Current.Error(e.ToString());
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Nulling the field lets SendLeds start the next refresh.
                                    refreshTask = null;
                                }
                            });
                        }
                    }
                    else
                    {
                        // Not recorded while a refresh runs, so the next call sends this state.
                        return false;
                    }
                    // Recorded even when no task was started because the driver is disconnected.
                    stateComparer.SetLastState(state);
                    return true;
                }
            }
            catch (Exception)
            {
                // Errors thrown while scheduling also mark the driver disconnected.
                IsConnected = false;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Uses the same header as an LED packet but with command 0x02 and argument 0x01;
        /// ReleaseControl sends the same bytes with 0x00.
        /// </summary>
        private void TakeControl()
        {
            var j = 0;
            reportBuffer[j++] = 0xF0;

            reportBuffer[j++] = 0x00;
            reportBuffer[j++] = 0x00;
            reportBuffer[j++] = 0x00;
            reportBuffer[j++] = 0x00;
            reportBuffer[j++] = 0x00;

            reportBuffer[j++] = 0xEC;
            reportBuffer[j++] = 0x02;
            reportBuffer[j++] = 0x01;
            WriteReport();
        }

        private void ReleaseControl()
        {
            var j = 0;
            reportBuffer[j++] = 0xF0;

            reportBuffer[j++] = 0x00;
            reportBuffer[j++] = 0x00;
            reportBuffer[j++] = 0x00;
            reportBuffer[j++] = 0x00;
            reportBuffer[j++] = 0x00;

            reportBuffer[j++] = 0xEC;
            reportBuffer[j++] = 0x02;
            reportBuffer[j++] = 0x00;
            WriteReport();
        }

        /// <summary>
        /// In output-report mode the first outputReportBuffer.Length bytes of reportBuffer are
        /// copied, so the device's report length decides how much is sent.
        /// </summary>
        private void WriteReport()
        {
            if (useHidOutputReports)
            {
                Array.Copy(reportBuffer, outputReportBuffer, outputReportBuffer.Length);
                hidStream.Write(outputReportBuffer);
            }
            else
            {
                hidStream.SetFeature(reportBuffer);
            }
        }

        public Report InputReport { get; }

        /// <summary>
        /// A failed read of the stream sets IsConnected to false, which ends the loop; other errors
        /// are swallowed and the loop keeps going.
        /// </summary>
        private void PollData()
        {
            byte[] read = null;
            while (IsConnected)
            {
                try
                {
                    read = hidStream.Read();
                    if (read != null && read.Length > 0)
                    {
                        // Only report ID 1 is decoded; other reports are ignored.
                        if (read[0] == 1)
                        {
                            if ((!read.SequenceEqual(olddata)))
                            {
                                _inputParser.TryParseReport(read, 0, InputReport);

                                // Searches once for the first value whose first usage lies on
                                // vendor page 0xFF00 with a usage ID below 0x100.
                                if (parserIndex == -2)
                                {
                                    parserIndex = -1;
                                    for (int i = 0; i < _inputParser.ValueCount; i++)
                                    {
                                        DataValue value = _inputParser.GetValue(i);
                                        if ((value.Usages.FirstOrDefault() & 0XFFFFFF00) == 0XFF000000)
                                        {
                                            parserIndex = i;
                                            break;
                                        }
                                    }
                                }

                                // A match at index 0 is treated like no match and leaves positions
                                // untouched.
                                if (parserIndex > 0)
                                {
                                    bool hasupdate = false;
                                    DataValue value = _inputParser.GetValue(parserIndex);
                                    // Each encoder spans 8 one-bit values, so 32 elements describe
                                    // 4 encoders.
                                    int numEncoders = value.DataItem.ElementCount / 0x08;

                                    for (int j = 0; j < numEncoders; j++)
                                    {
                                        int pos = -1;

                                        byte intvalue = 0;
                                        //lit chaque bit de l'encodeur
                                        for (int k = 0; k < 0x08; k++)
                                        {
                                            // Value k of encoder j sits at parserIndex + j*8 + k,
                                            // and it sets bit k when its physical value is
                                            // positive.
                                            if (_inputParser.GetValue(parserIndex + j * 0x08 + k).GetPhysicalValue() > 0)
                                                intvalue |= (byte)(1 << k);
                                        }

                                        // With bit 7 clear the low nibble is the position, so 0x05
                                        // gives 5. With bit 7 set the position is -1, so 0x85
                                        // gives -1.
                                        bool hors_centre = (intvalue & 0x80) == 0;
                                        byte bvaleur_bouton = (byte)(intvalue & 0x0F);
                                        pos = hors_centre ? bvaleur_bouton : -1;

                                        // Only a real change flags settings, so identical reports
                                        // cause no redraw.
                                        if (encodersPositions[j] != pos)
                                        {
                                            hasupdate = true;
                                            encodersPositions[j] = pos;
                                            SettingsChanged();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
                {
                    // The device is gone; the loop ends here.
                    IsConnected = false;
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot alter the polled positions.
        /// </summary>
        public int[] GetEncodersPositions()
        {
            return encodersPositions.ToArray();
        }

        public void Dispose()
        {
            var totalTimer = Stopwatch.StartNew();
            var stepTimer = Stopwatch.StartNew();
            var task = refreshTask;
            // Waits at most 2 seconds for a running refresh; the result is only logged.
            var refreshCompleted = task == null || task.Wait(2000);
            Current.Debug("Simagic wheel Dispose: refresh wait " + stepTimer.ElapsedMilliseconds + "ms (completed: " + refreshCompleted + ")");

            stepTimer.Restart();
            try
            {
                // Release errors are ignored so the stream is still closed.
                if (IsConnected)
                    ReleaseControl();
            }
            catch { }
            finally
            {
                Current.Debug("Simagic wheel Dispose: release control " + stepTimer.ElapsedMilliseconds + "ms");
            }

            // Cleared before closing, which stops SendLeds from scheduling and lets the polling
            // loop end once its read returns or fails.
            IsConnected = false;

            stepTimer.Restart();
            try { hidStream?.Close(); }
            finally { Current.Debug("Simagic wheel Dispose: HID close " + stepTimer.ElapsedMilliseconds + "ms"); }

            stepTimer.Restart();
            try { hidStream?.Dispose(); }
            finally { Current.Debug("Simagic wheel Dispose: HID dispose " + stepTimer.ElapsedMilliseconds + "ms (total: " + totalTimer.ElapsedMilliseconds + "ms)"); }
        }

        public void Clear()
        {
            var totalTimer = Stopwatch.StartNew();
            var stepTimer = Stopwatch.StartNew();
            var task = refreshTask;
            // Waits first so the empty state is not refused because a refresh is still running.
            var initialRefreshCompleted = task == null || task.Wait(2000);
            var initialRefreshMs = stepTimer.ElapsedMilliseconds;

            stepTimer.Restart();
            // forceRefresh makes the empty state go out even if it matches the last one. If a
            // refresh is still running, this returns false and nothing is sent.
            SendLeds(LedDeviceState.CreateEmpty(), true);
            var scheduleMs = stepTimer.ElapsedMilliseconds;

            stepTimer.Restart();
            var clearTask = refreshTask;
            // Waits up to 2 seconds for the clearing refresh to reach the device.
            var clearCompleted = clearTask == null || clearTask.Wait(2000);
            Current.Debug("Simagic wheel Clear: initial wait " + initialRefreshMs + "ms (completed: " + initialRefreshCompleted + "), scheduling " + scheduleMs + "ms, clear wait " + stepTimer.ElapsedMilliseconds + "ms (completed: " + clearCompleted + "), total " + totalTimer.ElapsedMilliseconds + "ms");
        }

        /// <summary>
        /// Also called by the polling thread on encoder changes; the next SendLeds then redraws
        /// regardless of state.
        /// </summary>
        public void SettingsChanged()
        {
            settingsChanged = true;
        }
    }
}
