/*
 * Drives an RGB LED device over HID. GetDevice finds a device by vendor and product ID, and the
 * private constructor opens its stream. SendLeds checks the state against the last one sent. When
 * a send is needed and none is pending, it starts a background task that splits the LEDs into
 * packs and writes each pack as an output report from one shared 64-byte buffer. If that task
 * fails, it logs the error and marks the driver disconnected, and it always resets the task field
 * so a later call can start another send.
 */
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using HidSharp.Reports;
using SimHub;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LanleLio
{
    /// <summary>
    /// Sends up to 20 RGB LEDs per 64-byte output report with a 3-byte header.
    /// </summary>
    public class ApexSimRacingHIDDriver : Base.DriverBase, IDisposable, ILedButtonsDriver, IHardwareIdProvider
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
                // A forced refresh skips the change check; Clear relies on this to push an empty
                // state.
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
                    // A new send starts only when no earlier one is in flight. Otherwise this
                    // returns false without recording the state, so the next call still sees it as
                    // changed.
                    if (refreshTask == null ||
                        refreshTask?.Status == TaskStatus.RanToCompletion ||
                        refreshTask?.Status == TaskStatus.Faulted)
                    {

                        if (IsConnected)
                        {
                            // The pack loop runs off the caller's thread and reuses the single
                            // reportBuffer for every pack; the check above allows only one such
                            // task at a time.
                            this.refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    int ledsPerPack = 20;
                                    // Without a physical count from the mapper, 120 LEDs are
                                    // assumed, giving 6 packs; a count of 0 writes no report at
                                    // all.
                                    int ledsCount = mapper.GetPhysicalLedCount() ?? 120;
                                    // Rounded up: 45 LEDs gives packs of 20, 20 and 5.
                                    int packsCount = (int)Math.Ceiling((double)ledsCount / ledsPerPack);

                                    for (int packIndex = 0; packIndex < packsCount; packIndex++)
                                    {
                                        // With 45 LEDs, pack 2 starts at LED 40 with 5 remaining,
                                        // so it carries 5 LEDs.
                                        int startLed = packIndex * ledsPerPack;
                                        int remainingLeds = ledsCount - startLed;
                                        int currentLedsInPack = Math.Min(ledsPerPack, remainingLeds);

                                        int payloadIndex = 0;

                                        reportBuffer[payloadIndex++] = 0x01; // prefix
                                        // The last pack carries 21 instead of 20 so the device
                                        // knows the frame is complete.
                                        reportBuffer[payloadIndex++] = packIndex == packsCount - 1 ? (byte)21 : (byte)20; // 21 for last pack, 20 for intermediate packs
                                        // The start index is a single byte, so LEDs beyond 255
                                        // wrap.
                                        reportBuffer[payloadIndex++] = (byte)startLed;

                                        // 3 header bytes plus 60 colour bytes fit in 64; the
                                        // trailing byte stays zero.
                                        Array.Clear(this.reportBuffer, payloadIndex, reportBuffer.Length - payloadIndex);

                                        for (int i = 0; i < currentLedsInPack; i++)
                                        {
                                            // The LED index is global across packs: pack 1, slot 0
                                            // is LED 20.
                                            var clr = mapper.GetColor(i + startLed, state);

                                            reportBuffer[payloadIndex++] = clr.R;
                                            reportBuffer[payloadIndex++] = clr.G;
                                            reportBuffer[payloadIndex++] = clr.B;
                                        }

                                        // The whole 64-byte buffer is written even for a short
                                        // pack; the unused colour bytes are zero from the clear
                                        // above.
                                        hidStream.Write(reportBuffer);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.Current.Error($"Device connection lost (ApexSimRacingHIDDriver)");
                                    Logging.Current.Error(ex.ToString());
                                    // Marking the driver disconnected stops further sends until it
                                    // is recreated.
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Clearing the field lets the next SendLeds start a new task.
                                    refreshTask = null;
                                }
                            });
                        }

                        // The state is recorded as sent even when disconnected, so an unchanged
                        // state is not retried without forceRefresh.
                        stateComparer.SetLastState(state);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                // A failure outside the background task also marks the driver disconnected.
                IsConnected = false;
                return false;
            }
        }

        /// <summary>
        /// The buffer holds one report at a time and is shared by every pack and every send.
        /// </summary>
        private byte[] reportBuffer = new byte[64]; // max HID OUT size

        private ApexSimRacingHIDDriver(HidDevice device, IPhysicalMapper mapper)
        {
            // If opening fails, mapper stays null and IsConnected is false, so SendLeds never
            // reaches the mapper.
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }
            this.mapper = mapper;
        }

        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid)
        {
            // Every interface of the device shares the vendor ID 0x0483 and the given product ID,
            // hence the selection below.
            var hidDeviceS = DeviceList.Local.GetHidDevices(vendorID: 0x0483, productID: pid).ToList();
            HidDevice hidDevice = null;

            // With a single match it is used directly; with several, the interface exposing usage
            // 0xFF000077 is chosen, or none if no interface has it.
            if (hidDeviceS.Count == 1)
            {
                hidDevice = hidDeviceS[0];
            }
            else
            {
                hidDevice = hidDeviceS.Where(i => i.GetReportDescriptor().DeviceItems.Any(j => j.Usages.ContainsValue(0xFF000077))).FirstOrDefault();
            }

            if (hidDevice != null)
                return new ApexSimRacingHIDDriver(hidDevice, mapper) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(hidDevice) };
            return null;
        }

        public void Dispose()
        {
            // Waits up to 2 seconds for a pending send before the stream is closed.
            refreshTask?.Wait(2000);
            this.IsConnected = false;
            // The stream is closed only after IsConnected is false, so no new send starts on it.
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        public void Clear()
        {
            // Waiting before and after lets the forced empty state start and then reach the
            // device.
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
