/*
 * Drives the LEDs of a HID device found by vendor and product ID, sending colors from a physical
 * mapper in chunked reports. SendLeds checks for a state change and starts a background write task
 * unless the previous one is still pending; that task clears its own handle when done. A failed
 * write marks the driver as disconnected. Dispose and Clear wait up to two seconds for a pending
 * write before closing the stream or sending an empty state.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LanleLio
{
    public class SimCoreUD68Driver : DriverBase, ILedButtonsDriver
    {
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;
        /// <summary>
        /// One buffer is reused for every chunk and call; each chunk rewrites the header and clears
        /// the rest before filling it.
        /// </summary>
        private byte[] reportBuffer = new byte[65]; // 1 byte Report ID + 64 bytes data

        Task refreshTask = null;
        public IPhysicalMapper GetPhysicalMapper() => mapper;

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
                    // While a write is still pending, the call returns false and the state is not
                    // recorded, so the next call still sees the change.
                    if (refreshTask == null || refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted)
                    {
                        if (IsConnected)
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    const int MAX_LEDS_PER_CHUNK = 19;
                                    // Falls back to 22 LEDs when the mapper reports no count.
                                    var TOTAL_LEDS = mapper.GetPhysicalLedCount() ?? 22;
                                    // With 22 LEDs this gives 2 chunks: LEDs 0 to 18, then 19 to
                                    // 21, since the second is capped at 22 - 19 = 3.
                                    int totalChunks = (int)Math.Ceiling((double)TOTAL_LEDS / MAX_LEDS_PER_CHUNK);

                                    for (int chunkIndex = 0; chunkIndex < totalChunks; chunkIndex++)
                                    {
                                        int startLed = chunkIndex * MAX_LEDS_PER_CHUNK;
                                        int ledsInThisChunk = Math.Min(MAX_LEDS_PER_CHUNK, TOTAL_LEDS - startLed);

                                        int idx = 0;

                                        // --- HID Header ---
                                        reportBuffer[idx++] = 0x00;                           // Report ID
                                        reportBuffer[idx++] = 0x01;                           // CMD: Set LED strip values
                                        reportBuffer[idx++] = (byte)((chunkIndex == totalChunks - 1) ? 1 : 0); // Last chunk?
                                        reportBuffer[idx++] = (byte)(chunkIndex);          // Chunk index

                                        // Zero initialize the remaining LED slots
                                        Array.Clear(reportBuffer, idx, reportBuffer.Length - idx);

                                        // --- LED Data ---
                                        for (int j = 0; j < ledsInThisChunk; j++)
                                        {
                                            // The LED index is the chunk offset plus j; a full
                                            // chunk uses 4 header bytes plus 19 × 3 color bytes,
                                            // 61 of the 65.
                                            var color = mapper.GetColor(j + MAX_LEDS_PER_CHUNK * chunkIndex, state);
                                            reportBuffer[idx++] = color.R;
                                            reportBuffer[idx++] = color.G;
                                            reportBuffer[idx++] = color.B;
                                        }

                                        hidStream.Write(reportBuffer);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    SimHub.Logging.Current.Error("Device connection lost (SimCoreUD68Driver)");
                                    SimHub.Logging.Current.Error(ex.ToString());
                                    // The failure only sets the connection flag here; no reconnect
                                    // is attempted.
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Clearing the handle lets the next SendLeds start a new
                                    // write.
                                    refreshTask = null;
                                }
                            });

                        // The state counts as sent as soon as the task starts, and also when not
                        // connected and no task ran.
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



        // --- Device Creation ---
        private SimCoreUD68Driver(HidDevice device, IPhysicalMapper mapper)
        {
            // If opening fails, the driver stays disconnected and returns before the mapper is
            // stored.
            if (!device.TryOpen(out hidStream))
            { IsConnected = false; return; }

            this.mapper = mapper;
        }

        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid = 600)
        {
            // Only the first device with this vendor and product ID is used.
            var device = DeviceList.Local.GetHidDevices(vendorID: 0xA916, productID: pid)
                         .FirstOrDefault();
            if (device != null)
                return new SimCoreUD68Driver(device, mapper) { SerialNumber = device.GetSerialNumberSafe() };
            return null;
        }

        public void Dispose()
        {
            // Waits for a pending write so the stream isn't closed under it; after two seconds it
            // closes anyway.
            refreshTask?.Wait(2000);
            IsConnected = false;
            hidStream?.Close();
            hidStream?.Dispose();
        }

        public void Clear()
        {
            refreshTask?.Wait(2000);
            // The first wait lets a running write finish so this forced empty state is not
            // skipped; the second lets the clearing write complete.
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
