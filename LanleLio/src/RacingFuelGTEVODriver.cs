/*
 * Drives twelve RGB LEDs on a HID device of vendor 0x0483 through a HidSharp stream, writing one
 * 38-byte report per frame from a background task. SendLeds sends only when the state changed or a
 * refresh is forced, and at most one send runs at a time, tracked by refreshTask. Brightness goes
 * out as its own three-byte report before the colour report, and only when it differs from the
 * last value sent. GetDevice opens the first device found for the product id, which defaults to
 * 0xa4c0.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using System;
using System.Linq;
using System.Threading.Tasks;
using TaltaZa.Extensions;

#nullable enable

namespace LanleLio
{
    public class RacingFuelGTEVODriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        private readonly IPhysicalMapper mapper;
        private HidStream? hidStream;
        private Task? refreshTask;

        /// <inheritdoc />
        public IPhysicalMapper GetPhysicalMapper()
        {
            return this.mapper;
        }

        /// <inheritdoc />
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
                    // A running send blocks a new one: false is returned and the state is not
                    // recorded, so the change stays pending for a later call.
                    if(refreshTask == null || refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted)
                    {
                        if (IsConnected)
                        {
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // lastbrightness starts at -1, so the first send writes a
                                    // brightness report; after that, one is written only on
                                    // change.
                                    if (lastbrightness != state.RpmBrightness)
                                    {
                                        lastbrightness = state.RpmBrightness;
                                        // RpmBrightness is scaled to a percentage and clamped, so
                                        // 0.75 gives 75 and 1.5 gives 100.
                                        hidStream.Write(new byte[] { 0, 4, (byte)((state.RpmBrightness * 100).Clamp(0, 100)) }); //FEATURE_REPORT_ID_DIMMING
                                    }

                                    // Each report can contain up to 12 values.
                                    var amountLedsPerReport = 12;

                                    // Create a buffer to store the data.
                                    var report = this.reportBuffer;
                                    // The shared reportBuffer is overwritten each frame, and only
                                    // one task fills it at a time because of the refreshTask
                                    // check. Two header bytes, 0 and 1, come before the colours.
                                    var bufferIndex = 0;
                                    report[bufferIndex++] = 0;
                                    report[bufferIndex++] = 1;

                                    // Add all LEDS
                                    for (var ledReportOffset = 0; ledReportOffset < amountLedsPerReport; ledReportOffset++)
                                    {
                                        // Mapper indices 0 to 11 give the colours at three bytes
                                        // each, so 2 + 12 × 3 fills all 38 bytes.
                                        var mappedColor = this.mapper.GetColor(ledReportOffset, state);
                                        report[bufferIndex++] = mappedColor.R;
                                        report[bufferIndex++] = mappedColor.G;
                                        report[bufferIndex++] = mappedColor.B;
                                    }

                                    hidStream.Write(reportBuffer);
                                }
                                catch (Exception ex)
                                {
                                    SimHub.Logging.Current.Error($"Device connection lost (RacingFuelGTEVODriver)");
                                    SimHub.Logging.Current.Error(ex.ToString());

                                    // A failed write marks the device disconnected, so later calls
                                    // stop starting sends.
                                    IsConnected = false;
                                }
                                finally
                                {
                                    refreshTask = null;
                                }
                            });
                        }

                        // The state is recorded, and true returned, even when disconnected and
                        // nothing was sent.
                        stateComparer.SetLastState(state);
                        return true;
                    }
                }
            }
            catch (Exception) 
            {
                IsConnected = false;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Sized exactly for the two header bytes and twelve RGB triples.
        /// </summary>
        byte[] reportBuffer = new byte[38];
        double lastbrightness = -1;

        /// <summary>
        /// If the stream cannot be opened, the driver stays disconnected.
        /// </summary>
        private RacingFuelGTEVODriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }

            this.mapper = mapper;
        }

        public static ILedButtonsDriver? GetDevice(IPhysicalMapper mapper, int pid = 0xa4c0)
        {
            // Only the first device listed for vendor 0x0483 and this product id is used; null is
            // returned when none exists.
            var device = DeviceList.Local.GetHidDevices(0x0483, pid).FirstOrDefault();
            if(device != null)
            {
                return new RacingFuelGTEVODriver(device, mapper)
                {
                    SerialNumber = device != null ? SerialNumbersStore.GetSerialNumberSafe(device) : null
                };
            }
            return null;
        }

        public void Dispose()
        {
            // Waits up to 2 s for a running send before closing the stream, and marks the driver
            // disconnected so no new send starts.
            refreshTask?.Wait(2000);
            IsConnected = false;
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        /// <inheritdoc />
        public void Clear()
        {
            // The first wait frees refreshTask so the forced blank frame is accepted, and the
            // second waits for that frame to be written.
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
