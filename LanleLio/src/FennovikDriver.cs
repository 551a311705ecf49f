/*
 * Drives a HID LED device by writing colors in 64-byte output reports of up to 20 RGB LEDs each,
 * plus an optional report of on/off button states. GetDevice picks the device whose serial number
 * matches the request. SendLeds hands each changed state to a background task and allows only one
 * task at a time; the task clears refreshTask when it ends. A failure inside the task or in
 * SendLeds sets IsConnected false, after which no new task is started. Dispose and Clear wait up
 * to two seconds for a running task before acting.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using HidSharp.Reports;
using SimHub;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using static Newtonsoft.Json.JsonConvert;
using static TaltaZa.Extensions.LinqExtensions;
namespace LanleLio
{
    public class FennovikDriver : DriverBase, IDisposable, ILedButtonsDriver, IHardwareIdProvider
    {
        /// <summary>
        /// Number of on/off buttons sent after the color packs; zero skips that report.
        /// </summary>
        private readonly int bWButtonsCount = 0;
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;
        private Task refreshTask;
        public string GetConnectedHardwareId()
        {
            // Null when the stream never opened.
            return hidStream?.Device?.DevicePath;
        }

        public IPhysicalMapper GetPhysicalMapper() => mapper;

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
                    // While a refresh is still running, the call returns false without recording
                    // the state, so the same state counts as changed on the next call.
                    if (refreshTask == null ||
                        refreshTask?.Status == TaskStatus.RanToCompletion ||
                        refreshTask?.Status == TaskStatus.Faulted)
                    {

                        if (IsConnected)
                        {
                            this.refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    int ledsPerPack = 20;
                                    // Falls back to 120 LEDs when the mapper reports no count. For
                                    // example, 50 LEDs give 3 packs starting at 0, 20 and 40,
                                    // holding 20, 20 and 10 LEDs.
                                    int ledsCount = mapper.GetPhysicalLedCount() ?? 120;
                                    int packsCount = (int)Math.Ceiling((double)ledsCount / ledsPerPack);

                                    for (int packIndex = 0; packIndex < packsCount; packIndex++)
                                    {
                                        int startLed = packIndex * ledsPerPack;
                                        int remainingLeds = ledsCount - startLed;
                                        int currentLedsInPack = Math.Min(ledsPerPack, remainingLeds);

                                        int payloadIndex = 0;

                                        reportBuffer[payloadIndex++] = 0x5A; // prefix 
                                        reportBuffer[payloadIndex++] = packIndex == packsCount - 1 ? (byte)16 : (byte)17; // 0x10 for last pack, 0x11 for intermediate packs
                                        reportBuffer[payloadIndex++] = (byte)startLed;
                                        reportBuffer[payloadIndex++] = (byte)currentLedsInPack;

                                        // Zeroes the old payload so a shorter final pack does not
                                        // carry colors from the previous pack; 4 header bytes plus
                                        // 20 × 3 color bytes exactly fill the 64 bytes.
                                        Array.Clear(this.reportBuffer, payloadIndex, reportBuffer.Length - payloadIndex);

                                        for (int i = 0; i < currentLedsInPack; i++)
                                        {
                                            var clr = mapper.GetColor(i + startLed, state);

                                            reportBuffer[payloadIndex++] = clr.R;
                                            reportBuffer[payloadIndex++] = clr.G;
                                            reportBuffer[payloadIndex++] = clr.B;
                                        }

                                        hidStream.Write(reportBuffer);
                                    }

                                    // Each button gets one byte: 1 when the red channel of its
                                    // encoder color is above zero, otherwise 0. Missing entries
                                    // default to black and so read as off.
                                    if (bWButtonsCount > 0)
                                    {
                                        int payloadIndex = 0;

                                        reportBufferBW[payloadIndex++] = 0x5A; // prefix 
                                        reportBufferBW[payloadIndex++] = 0x12; // 0x12 for BW buttons
                                        reportBufferBW[payloadIndex++] = 0; // unused for BW
                                        reportBufferBW[payloadIndex++] = (byte)bWButtonsCount;

                                        for (int i = 0; i < bWButtonsCount; i++)
                                        {
                                            reportBufferBW[payloadIndex++] = state.EncodersState.ItemAtIndexOrDefault(i, Color.Black).R > 0 ? (byte)0x01 : (byte)0x0;
                                        }
                                        hidStream.Write(reportBufferBW);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.Current.Error($"Device connection lost (FennovikDriver)");
                                    Logging.Current.Error(ex.ToString());
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Clearing the field lets the next SendLeds start a new
                                    // refresh.
                                    refreshTask = null;
                                }
                            });
                        }

                        // Recorded even when disconnected and no task was started.
                        stateComparer.SetLastState(state);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                IsConnected = false;
                return false;
            }
        }

        /// <summary>
        /// Registers the serial numbers of all listed devices, then returns a driver for the first
        /// one matching requestedSerialNumber, or null if none matches.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid, int BWButtonsCount = 0, string requestedSerialNumber = null, int vid = 0x0483)
        {
            var serialNumber = requestedSerialNumber;
            var list = DeviceList.Local.GetHidDevices(vendorID: vid, productID: pid).ToList<HidDevice>();
            SerialNumbersStore.AddSerialNumbers(list);

            foreach (var hidDev in list)
            {
                Logging.Current.Debug($"Scanning {hidDev.DevicePath}, sn {SerialNumbersStore.GetSerialNumberSafe(hidDev) ?? "No SN"} (requested : {vid}, {pid}, {serialNumber})");
                if (SerialNumbersStore.IsMatchingSerialNumber(serialNumber, hidDev))
                {
                    Logging.Current.Debug($"Connecting {hidDev.DevicePath}, sn {SerialNumbersStore.GetSerialNumberSafe(hidDev)} (requested : {vid}, {pid}, {serialNumber ?? "No SN"})");
                    return new FennovikDriver(hidDev, mapper, BWButtonsCount) { SerialNumber = hidDev != null ? SerialNumbersStore.GetSerialNumberSafe(hidDev) : null };
                }
            }
            return null;
        }

        private byte[] reportBufferBW = new byte[64]; // max HID OUT size
        private byte[] reportBuffer = new byte[64]; // max HID OUT size

        /// <summary>
        /// If the stream cannot be opened, mapper and button count stay unset and the driver
        /// reports disconnected.
        /// </summary>
        private FennovikDriver(HidDevice device, IPhysicalMapper mapper, int bWButtonsCount)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }
            this.mapper = mapper;
            this.bWButtonsCount = bWButtonsCount;
        }

        public void Dispose()
        {
            // Gives a running refresh up to two seconds to finish before the stream is closed
            // under it.
            refreshTask?.Wait(2000);
            this.IsConnected = false;
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        /// <summary>
        /// The first wait lets a pending refresh end so the forced empty state is not turned away
        /// as busy; the second waits for that clearing frame itself.
        /// </summary>
        public void Clear()
        {
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
