/*
 * Drives a 20-LED HID device by building one 65-byte report, a fixed four-byte header followed by
 * G,R,B triples, and writing it from a background task. SendLeds starts the task only when the
 * state changed or a refresh is forced and no earlier task is still running. A failed write logs
 * the error and clears IsConnected. GetDevice opens the first matching device, Clear sends an
 * empty state, and Dispose waits for a pending write and closes the stream.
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
    /// 20 RGB LEDs written as a single 65-byte report.
    /// </summary>
    public class SimCoreSTD98Driver : DriverBase, IDisposable, ILedButtonsDriver
    {
        /// <summary>
        /// Stays null when the open fails; IsConnected is then false, so the task that calls
        /// GetColor never starts.
        /// </summary>
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;

        /// <summary>
        /// Guards against overlapping writes; the task resets it to null when it ends.
        /// </summary>
        private Task refreshTask;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        /// <summary>
        /// Returns true whenever the guard passes, even when disconnected. Returns false on no
        /// change, a running task, or an exception on the calling thread.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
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

                                    // The header is four bytes: 1, 1, 0, 0. The 20 LEDs of G,R,B
                                    // then fill the remaining 60 bytes exactly.
                                    reportBuffer[i++] = 1; 
                                    reportBuffer[i++] = 1;
                                    reportBuffer[i++] = 0;
									reportBuffer[i++] = 0;
									// LED n starts at byte 4 + 3n, so LED 19 fills bytes 61 to 63,
									// and byte 64 keeps its initial zero.
									for (var index = 0; index < ledCount; index++)
                                    {
                                        var color = mapper.GetColor(index, state, false);
                                        
                                        // Green goes first: pure red (255, 0, 0) is written as 0,
                                        // 255, 0.
                                        reportBuffer[i++] = color.G;
                                        reportBuffer[i++] = color.R;
                                        reportBuffer[i++] = color.B;

                                    }

                                    // The full 65-byte buffer is written in one call.
                                    hidStream.Write(reportBuffer);
                                }
                                catch (Exception e)
                                {
                                    Current.Error("Device connection lost (SimCoreSTD98Driver)");
                                    Current.Error(e.ToString());

                                    // While this stays false, SendLeds starts no further task.
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Runs on success and on failure, so the next SendLeds can
                                    // start a new write.
                                    refreshTask = null;
                                }

                            });
                        }
                        // Recorded even when disconnected, so an unchanged state is not resent
                        // next call.
                        stateComparer.SetLastState(state);
                        return true;

                    }
                }
            }
            catch (Exception)
            {
                // Only exceptions on the calling thread reach this point; task errors are handled
                // inside the task.
                IsConnected = false;
                return false;
            }

            return false;
        }
        /// <summary>
        /// 4 header bytes + 20 × 3 colour bytes use 64 of the 65 bytes.
        /// </summary>
        private byte[] reportBuffer = new byte[65];

        #region Static Methods
        /// <summary>
        /// When the open fails, mapper is left null and IsConnected is set false; the instance is
        /// still created.
        /// </summary>
        private SimCoreSTD98Driver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }

            this.mapper = mapper;
        }

        /// <summary>
        /// Takes the first HID device with vendor 0xA916 and the given product id, and returns null
        /// when none is found.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid = 0x012C)
        {
            var gearUpMainDevice = DeviceList.Local.GetHidDevices(vendorID: 0xA916, productID: pid).FirstOrDefault();

            if ((gearUpMainDevice != null))
            {
                return new SimCoreSTD98Driver(gearUpMainDevice, mapper) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(gearUpMainDevice) };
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
            // The waits before and after keep the blank frame from being skipped by the
            // single-task guard.
            refreshTask?.Wait(2000);
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
