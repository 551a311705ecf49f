/*
 * Drives LEDs on a HID device by splitting the mapped colors into output reports of at most 20
 * LEDs each. GetDevice registers the serial number of every matching device, then picks the first
 * one with output reports whose trimmed serial number matches the request, or any such device if
 * no serial number was given. SendLeds starts a background task for each changed or forced state,
 * with only one task running at a time, and Clear and Dispose wait on that task.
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
    public class GSISimOSDriver : DriverBase, IDisposable, ILedButtonsDriver, IHardwareIdProvider
    {
        private readonly IPhysicalMapper mapper;

        private HidSharp.HidStream hidStream;
        /// <summary>
        /// Reused 64-byte report: 4 header bytes, then up to 20 RGB triples (60 bytes), which fills
        /// it exactly.
        /// </summary>
        private byte[] reportBuffer = new byte[64];
        private Task refreshTask;

        /// <summary>
        /// Device path of the open stream, or null when no stream was opened.
        /// </summary>
        public string GetConnectedHardwareId()
        {
            return this.hidStream?.Device?.DevicePath;
        }

        public IPhysicalMapper GetPhysicalMapper()
        {
            return this.mapper;
        }

        /// <summary>
        /// If TryOpen fails, the constructor returns before the mapper is stored.
        /// </summary>
        private GSISimOSDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (device?.TryOpen(out this.hidStream) == false)
            {
                this.IsConnected = false;
                return;
            }

            this.mapper = mapper;
        }

        /// <summary>
        /// vid defaults to 0x35F9, and a blank requestedSerialNumber accepts any device.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid, string requestedSerialNumber, int vid = 0x35F9)
        {
            HidDevice device = null;
            var devices = DeviceList.Local.GetHidDevices(vendorID: vid, productID: pid, serialNumber: null).ToList();

            foreach (var dev in devices)
            {
                // Devices with a blank serial number are not registered.
                if (!string.IsNullOrEmpty(SerialNumbersStore.GetSerialNumberSafe(dev).Trim()))
                    SerialNumbersStore.AddSerialNumber(
                        vid,
                        pid,
                        SerialNumbersStore.GetSerialNumberSafe(dev).Trim()
                    );
            }

            foreach (var dev in devices)
            {
                // Skips HID interfaces that have no output reports, since SendLeds writes output
                // reports.
                if (dev.GetReportDescriptor().OutputReports.Any())
                {
                    if (string.IsNullOrWhiteSpace(requestedSerialNumber)
                        || SerialNumbersStore.GetSerialNumberSafe(dev).Trim() == requestedSerialNumber.Trim())
                    {
                        device = dev;
                        break;
                    }
                }
            }


            if (device != null)
            {
                // SerialNumber is stored untrimmed, unlike the value used in the comparison above.
                return new GSISimOSDriver(device, mapper)
                {
                    SerialNumber = SerialNumbersStore.GetSerialNumberSafe(device)
                };
            }

            return null;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (this.stateComparer.HasChanged(state) || forceRefresh)
                {
                    if (this.refreshTask == null || this.refreshTask?.Status == TaskStatus.RanToCompletion
                    || this.refreshTask?.Status == TaskStatus.Faulted)
                    {
                        // When disconnected, no task starts, but the state is still recorded and
                        // true is returned.
                        if (this.IsConnected)
                        {
                            this.refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    var breakSize = 20;
                                    // Falls back to 120 LEDs when the mapper gives no physical
                                    // count.
                                    var totalLedCount = this.mapper.GetPhysicalLedCount() ?? 120;

                                    // For example, 120 LEDs give n = 6 reports, and 45 LEDs give n
                                    // = 3 with data lengths 20, 20 and 5.
                                    int n = (int)Math.Ceiling((decimal)totalLedCount / breakSize);
                                    for (int i = 0; i < n; i++)
                                    {
                                        var startIndex = i * breakSize;
                                        var dataLength = Math.Min(breakSize, totalLedCount - startIndex);

                                        int o = 0;

                                        // Every report begins with byte 4, followed by a byte that
                                        // is 1 only for the final chunk.
                                        this.reportBuffer[o++] = 4;
                                        this.reportBuffer[o++] = i == n - 1 ? (byte)1 : (byte)0; // isLast

                                        // For chunk i = 2 this is 40; dataLength counts the
                                        // triples that follow.
                                        this.reportBuffer[o++] = (byte)startIndex; // StartIndex
                                        this.reportBuffer[o++] = (byte)dataLength; // dataSize

                                        
                                        // Zeroes the rest of the report so a short final chunk
                                        // does not resend colors left from the previous chunk.
                                        Array.Clear(this.reportBuffer, o, this.reportBuffer.Length - o);

                                        for (int j = 0; j < dataLength; j++)
                                        {
                                            var color = this.mapper.GetColor(j + startIndex, state);

                                            this.reportBuffer[o++] = color.R;
                                            this.reportBuffer[o++] = color.G;
                                            this.reportBuffer[o++] = color.B;
                                        }

                                        this.hidStream?.Write(this.reportBuffer);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    SimHub.Logging.Current.Error("Device connection lost (GSISimOSDriver)");
                                    SimHub.Logging.Current.Error(ex.ToString());
                                    // A write failure marks the driver disconnected, which stops
                                    // later frames from starting.
                                    this.IsConnected = false;
                                }
                                finally
                                {
                                    this.refreshTask = null;
                                }
                            });
                        }

                        this.stateComparer.SetLastState(state);

                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Failures on the calling thread also mark the driver disconnected and report that
                // no frame was started.
                this.IsConnected = false;
                return false;
            }

            return false;
        }


        public void Dispose()
        {
            // Waits up to two seconds for a running frame before closing the stream it writes to.
            this.refreshTask?.Wait(2000);

            this.IsConnected = false;
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        public void Clear()
        {
            // Same wait, send, wait order as the other drivers, so the forced empty frame is not
            // skipped and has finished before returning.
            this.refreshTask?.Wait(2000);
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
            this.refreshTask?.Wait(2000);
        }
    }
}
