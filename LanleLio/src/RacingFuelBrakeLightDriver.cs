/*
 * Drives a 20-LED HID brake light. When the state changed or a refresh is forced, SendLeds copies
 * each mapped colour into a 61-byte report and writes it from a background task. The task writes
 * the whole buffer in one call; on failure it logs the error and clears IsConnected. GetDevice
 * opens the first matching device, Clear sends an empty state, and Dispose waits for a pending
 * write and closes the stream.
 */
using System;
using System.Threading.Tasks;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using static SimHub.Logging;
using System.Linq;
using LanleLio.Base;

namespace LanleLio
{
    /// <summary>
    /// Brake light with 20 RGB LEDs in one report: id 0, then R,G,B per LED, for 61 bytes.
    /// </summary>
    public class RacingFuelBrakeLightDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        /// <summary>
        /// Stays null when the open fails, but IsConnected is then false, so GetColor is never
        /// reached.
        /// </summary>
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;

        /// <summary>
        /// Set by SendLeds and reset to null by the task itself when it ends.
        /// </summary>
        private Task refreshTask;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        /// <summary>
        /// Returns true whenever the guard passes, even if disconnected and nothing is written.
        /// Returns false on no change, a busy task, or an exception on the calling thread.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
                    // Only one write runs at a time. A call made during a write returns false and
                    // is not queued.
                    if (refreshTask == null || (refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted))
                    {
                        if (IsConnected)
                        {
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    var ledCount = 20;
                                    var i = 0;

                                    reportBuffer[i++] = 0;
                                    for (var index = 0; index < ledCount; index++)
                                    {
                                        // LED n is written at bytes 1 + 3n to 3 + 3n, so LED 19
                                        // ends at byte 60, the last byte of the buffer.
                                        var color = mapper.GetColor(index, state, false);

                                        reportBuffer[i++] = color.R;
                                        reportBuffer[i++] = color.G;
                                        reportBuffer[i++] = color.B;

                                    }

                                    // The buffer is reused, and every byte is rewritten before
                                    // each write.
                                    hidStream.Write(reportBuffer);
                                }
                                catch (Exception e)
                                {
                                    Current.Error("Device connection lost (RacingFuelBrakeLightDriver)");
                                    Current.Error(e.ToString());

                                    // While this stays false, later SendLeds calls start no task.
                                    IsConnected = false;
                                }
                                finally
                                {
                                    refreshTask = null;
                                }

                            });
                        }
                        // Recorded even when no task started, so an unchanged state is not resent.
                        stateComparer.SetLastState(state);
                        return true;

                    }
                }
            }
            catch (Exception)
            {
                // Covers exceptions raised on the calling thread, such as from the state comparer.
                IsConnected = false;
                return false;
            }

            return false;
        }
        /// <summary>
        /// 1 + 20 × 3 = 61.
        /// </summary>
        private byte[] reportBuffer = new byte[61];

        #region Static Methods
        /// <summary>
        /// When the open fails, mapper is left null and IsConnected is set false, but the instance
        /// is still returned by GetDevice.
        /// </summary>
        private RacingFuelBrakeLightDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }

            this.mapper = mapper;
        }

        /// <summary>
        /// Picks the first HID device with vendor 0x0483 and the given product id, and returns null
        /// when there is none.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid = 0xA3EA)
        {
            var gearUpMainDevice = DeviceList.Local.GetHidDevices(vendorID: 0x0483, productID: pid).FirstOrDefault();

            if ((gearUpMainDevice != null))
            {
                return new RacingFuelBrakeLightDriver(gearUpMainDevice, mapper) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(gearUpMainDevice) };
            }

            return null;
        }
        #endregion



        /// <summary>
        /// Waits up to 2 s for a pending write before closing the stream.
        /// </summary>
        public void Dispose()
        {
            refreshTask?.Wait(2000);

            IsConnected = false;
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        public void Clear()
        {
            // The waits before and after keep the blank frame from being dropped by the
            // single-task guard.
            refreshTask?.Wait(2000);
            // Forced, so the empty frame is sent even if the last recorded state was already
            // empty.
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
