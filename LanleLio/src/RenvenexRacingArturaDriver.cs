/*
 * Drives a HID LED device by sending 63 LEDs as three feature reports of 21 LEDs each from a
 * background task. SendLeds starts a task only when the state has changed or a refresh is forced,
 * and no earlier task is still running. The task clears refreshTask when it finishes. Any failure
 * sets IsConnected false, which stops later refreshes. Dispose and Clear first wait up to two
 * seconds for a running task.
 */
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using SimHub;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LanleLio
{
    public class RenvenexRacingArturaDriver : Base.DriverBase, IDisposable, ILedButtonsDriver, IHardwareIdProvider
    {
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;
        private Task refreshTask;

        public string GetConnectedHardwareId()
        {
            return hidStream?.Device?.DevicePath;
        }

        public IPhysicalMapper GetPhysicalMapper() => mapper;

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
                    // A busy call returns false without recording the state, so the state is seen
                    // as changed again on the next call.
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
                                    int ledsPerPack = 21;
                                    // Fixed at 3 packs of 21, so mapper indices 0 to 62 are sent
                                    // whatever the mapper's LED count.
                                    int packsCount = 3;

                                    for (int pack = 0; pack < packsCount; pack++)
                                    {
                                        // 1. Reinitialisation complÃ¨te du buffer
                                        Array.Clear(reportBuffer, 0, reportBuffer.Length);
                                        reportBuffer[0] = 0;             // Report ID
                                        reportBuffer[1] = (byte)pack;    // Pack number

                                        // The 2 header bytes plus 21 × 3 color bytes end exactly
                                        // at the last index of the 65-byte buffer.
                                        int payloadIndex = 2;

                                        for (int i = 0; i < ledsPerPack; i++)
                                        {
                                            // For example, pack 2, LED 5 maps to index 5 + 2 × 21
                                            // = 47.
                                            var clr = mapper.GetColor(i + (pack * ledsPerPack), state, false);

                                            // Channels are written in G, R, B order.
                                            reportBuffer[payloadIndex++] = clr.G;
                                            reportBuffer[payloadIndex++] = clr.R;
                                            reportBuffer[payloadIndex++] = clr.B;
                                        }

                                        hidStream.SetFeature(reportBuffer);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Logging.Current.Error($"Device connection lost (RenvenexRacingArturaDriver)");
                                    Logging.Current.Error(ex.ToString());
                                    IsConnected = false;
                                }
                                finally
                                {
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
        /// Returns a driver for the first device with this vendor and product id, or null when none
        /// is attached.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid = 4180)
        {
            const int VID = 0x35EE;
            var hidDevice = DeviceList.Local.GetHidDevices(vendorID: VID, productID: pid).FirstOrDefault();

            if (hidDevice != null)
                return new RenvenexRacingArturaDriver(hidDevice, mapper) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(hidDevice) };
            return null;
        }

        public void Dispose()
        {
            // Only a timed-out wait is logged; the stream is closed either way.
            if (refreshTask?.Wait(2000) == false)
            {
                Logging.Current.Error($"RenvenexRacingArturaDriver dispose : Refresh task could not complete.");
            }
            this.IsConnected = false;
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        private byte[] reportBuffer = new byte[65];

        /// <summary>
        /// If the stream cannot be opened, the mapper stays unset and the driver reports
        /// disconnected.
        /// </summary>
        private RenvenexRacingArturaDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }
            this.mapper = mapper;
        }

        /// <summary>
        /// The first wait lets a busy refresh finish so the forced empty state is not turned away;
        /// the second waits for that clearing frame.
        /// </summary>
        public void Clear()
        {
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
