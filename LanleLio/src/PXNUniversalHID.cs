/*
 * Drives LEDs on HID devices of vendor 0x36e6 by writing up to three 64-byte output reports per
 * frame, one each for LEDs, buttons and encoders, which take consecutive mapper indices. GetDevice
 * first looks, among the given product ids, for a device with output report 0xD0 and the requested
 * serial number. Failing that, it queries devices with three fixed product ids using 0xd2 0x1 and
 * accepts one that reports a wanted product id, creating the driver in base mode. In base mode a
 * background loop reads 0xd2 0x2 reports into currentPid, and SendLeds marks the driver
 * disconnected once that differs from Wheelpid.
 */
using LanleLio.Base;
using LanleLio.HIDWrapper;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using HidSharp.Reports;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace LanleLio
{
    public class PXNUniversalHID : DriverBase, IDisposable, ILedButtonsDriver
    {
        private readonly IPhysicalMapper mapper;
        private readonly int ledsCount;
        private readonly int buttonsCount;
        private readonly int encodersCount;
        private IHIDStreamWrapper? hidStream;
        private Task? refreshTask;
        /// <summary>
        /// Holds the product id last reported in base mode, built low byte first from bytes 2 and 3
        /// of a 0xd2 0x2 report. It starts equal to Wheelpid.
        /// </summary>
        private int currentPid;
        public bool IsBase { get; }
        public int Wheelpid { get; }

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
                // In base mode, once the reported product id differs from the one connected at
                // creation, the driver marks itself disconnected and sends nothing. IsConnected
                // being false also ends the background read loop.
                if(IsBase && currentPid != Wheelpid)
                {
                    IsConnected = false;
                    return false;
                }
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
                    // A send still running blocks a new one: the call returns false and the state
                    // is not recorded.
                    if (refreshTask == null || refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted)
                    {
                        if (IsConnected)
                        {
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // ledIndex continues across the three reports. With 10 LEDs, 4
                                    // buttons and 2 encoders, the mapper is asked for indices 0-9,
                                    // 10-13 and 14-15.
                                    int ledIndex = 0;
                                    if (ledsCount > 0)
                                    {
                                        // Create a buffer to store the data.
                                        var buffer = new byte[64];
                                        // Each report holds 4 header bytes plus 3 per LED, so a
                                        // count up to 20 fits the 64 bytes (4 + 60). A larger
                                        // count writes past the end, and the exception is handled
                                        // as a lost connection.
                                        var bufferIndex = 0;
                                        buffer[bufferIndex++] = 0xd1; // Command ID
                                        buffer[bufferIndex++] = 0x0; // Start at LED...
                                        buffer[bufferIndex++] = (byte)ledsCount; // Set LED Count
                                        // This fourth byte is 1 here but 0x11 in the button and
                                        // encoder reports.
                                        buffer[bufferIndex++] = 1;

                                        // Add all the bytes representing led colors.
                                        for (var i = 0; i < ledsCount; i++)
                                        {
                                            var mappedColor = this.mapper.GetColor(ledIndex, state, false);
                                            buffer[bufferIndex++] = mappedColor.R;
                                            buffer[bufferIndex++] = mappedColor.G;
                                            buffer[bufferIndex++] = mappedColor.B;
                                            ledIndex++;
                                        }

                                        // Each write is followed by a 1 ms pause before the next
                                        // report.
                                        hidStream.Write(buffer);
                                        Thread.Sleep(1);
                                    }

                                    if (buttonsCount > 0)
                                    {
                                        // Create a buffer to store the data.
                                        var buffer = new byte[64];
                                        var bufferIndex = 0;
                                        buffer[bufferIndex++] = 0xd1; // Command ID
                                        buffer[bufferIndex++] = 0x0; // Start at LED...
                                        buffer[bufferIndex++] = (byte)buttonsCount; // Set LED Count
                                        // Inside this branch buttonsCount is positive, so this
                                        // expression is always 0x11.
                                        buffer[bufferIndex++] = (byte)(0x10 + (buttonsCount > 0 ? 1 : 0));

                                        // Add all the bytes representing led colors.
                                        for (var i = 0; i < buttonsCount; i++)
                                        {
                                            var mappedColor = this.mapper.GetColor(ledIndex, state, false);
                                            buffer[bufferIndex++] = mappedColor.R;
                                            buffer[bufferIndex++] = mappedColor.G;
                                            buffer[bufferIndex++] = mappedColor.B;
                                            ledIndex++;
                                        }

                                        hidStream.Write(buffer);
                                        Thread.Sleep(1);
                                    }

                                    if (encodersCount > 0)
                                    {
                                        // Create a buffer to store the data.
                                        var buffer = new byte[64];
                                        var bufferIndex = 0;
                                        buffer[bufferIndex++] = 0xd1; // Command ID
                                        // The encoder report differs from the button report only
                                        // in this second byte (0xc instead of 0x0) and in its
                                        // count.
                                        buffer[bufferIndex++] = 0xc; // Start at LED...
                                        buffer[bufferIndex++] = (byte)encodersCount; // Set LED Count
                                        buffer[bufferIndex++] = (byte)(0x10 + (encodersCount > 0 ? 1 : 0));

                                        // Add all the bytes representing led colors.
                                        for (var i = 0; i < encodersCount; i++)
                                        {
                                            var mappedColor = this.mapper.GetColor(ledIndex, state, false);
                                            buffer[bufferIndex++] = mappedColor.R;
                                            buffer[bufferIndex++] = mappedColor.G;
                                            buffer[bufferIndex++] = mappedColor.B;
                                            ledIndex++;
                                        }

                                        hidStream.Write(buffer);
                                        Thread.Sleep(1);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    SimHub.Logging.Current.Error($"Device connection lost (PXNUniversalHID)");
                                    SimHub.Logging.Current.Error(ex.ToString());

                                    // A failed write marks the device disconnected, which also
                                    // ends the base-mode read loop.
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Clearing the field lets the next call start a send.
                                    refreshTask = null;
                                }
                            });
                        }

                        // The state is recorded, and true returned, even when disconnected and
                        // nothing was written.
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
        /// Fields are set before the stream is opened. A driver whose stream failed to open
        /// therefore still reports IsBase and Wheelpid but stays disconnected.
        /// </summary>
        private PXNUniversalHID(HidDevice device, IPhysicalMapper mapper, int ledsCount, int buttonsCount, bool isBase, int wheelpid, int encodersCount)
        {
            this.mapper = mapper;
            this.ledsCount = ledsCount;
            this.buttonsCount = buttonsCount;
            this.encodersCount = encodersCount;
            IsBase = isBase;
            Wheelpid = wheelpid;
            currentPid = wheelpid;
            if (!device.TryOpenWrapper(out this.hidStream))
            {
                IsConnected = false;
                return;
            }
            try
            {
                // The D0 value sent depends on which sections exist: 0x03 for LEDs and buttons,
                // 0x01 for LEDs only, 0x02 for buttons only, and nothing when only encoders are
                // configured. Dispose later sends D0 0x00.
                if (ledsCount > 0 && buttonsCount > 0)
                {
                    hidStream.WriteBytes(new byte[] { 0xD0, 0x03 });
                    Thread.Sleep(10);
                }
                else if (ledsCount > 0)
                {
                    hidStream.WriteBytes(new byte[] { 0xD0, 0x01 });
                    Thread.Sleep(10);
                }
                else if (buttonsCount > 0)
                {
                    hidStream.WriteBytes(new byte[] { 0xD0, 0x02 });
                    Thread.Sleep(10);
                }
            }
            catch
            {
                // A failed initial write leaves the driver disconnected, so the base-mode loop
                // below exits at once.
                IsConnected = false;
            }
            // Base mode only: a background loop tracks the product id reported through the device.
            if (isBase) Task.Run(() =>
            {
                while (IsConnected)
                {
                    try
                    {
                        // The inner loop is left only by an exception, such as a failed read. The
                        // outer loop then waits 100 ms and resumes while still connected.
                        while (true)
                        {
                            hidStream.ReadTimeout = 0;
                            byte[] result = hidStream.Read(new byte[20]);
                            if (result[0] == 0xd2)
                            {
                                if (result[1] == 0x2)
                                {
                                    // Bytes 2 and 3 form the id low byte first, so 0x34 and 0x12
                                    // give 0x1234. Other reports are ignored.
                                    currentPid = result[2] + (result[3] << 8);
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                    Thread.Sleep(100);
                }
            });
        }

        public static ILedButtonsDriver? GetDevice(IPhysicalMapper mapper, string requestedSerialNumber, int ledCount, int buttonsCount, int encodersCount, params int[] pids)
        {
            foreach (var pid in pids)
            {
                // Devices are searched one product id at a time, in the order given.
                var myDevices = DeviceList.Local.GetHidDevices(0x36e6, pid).ToList();

                // Iterating over a copy allows devices without an output report of ID 0xD0 (the
                // report the constructor writes) to be removed from the list itself.
                foreach (var device in myDevices.ToList())
                {
                    var isMatching = device.GetReportDescriptor().OutputReports.Any(i => i.ReportID == 0xD0);
                    if (!isMatching)
                        myDevices.Remove(device);
                }

                // Serial numbers of the remaining devices are registered before matching.
                SerialNumbersStore.AddSerialNumbers(myDevices);

                foreach (var device in myDevices)
                {
                    // The first device whose serial number matches is opened directly, not in base
                    // mode.
                    if (SerialNumbersStore.IsMatchingSerialNumber(requestedSerialNumber, device))
                        return new PXNUniversalHID(device, mapper, ledCount, buttonsCount, false, pid, encodersCount)
                        {
                            SerialNumber = device != null ? SerialNumbersStore.GetSerialNumberSafe(device) : null
                        };
                }
            }

            // Fallback: devices with these three product ids are queried for a product id. A reply
            // matching any entry in pids yields a base-mode driver.
            foreach (var pid in new int[] { 0x4003, 0x400f, 0x400d })
            {
                var DevicesWithBase = DeviceList.Local.GetHidDevices(0x36e6, pid).ToList();
                foreach (var device in DevicesWithBase)
                {
                    try
                    {
                        // Only devices with 64-byte output reports are opened, and only for this
                        // query. The using block closes this stream, and the driver opens its own.
                        if (device.GetMaxOutputReportLength() == 64 && device.TryOpen(out var hidstream))
                        {
                            hidstream.ReadTimeout = 100;
                            using (hidstream)
                            {
                                hidstream.Write(new byte[] { 0xd2, 0x1 });
                                byte[] result = hidstream.Read();
                                // The reply must echo 0xd2 0x1. Bytes 2 and 3 then hold a product
                                // id, low byte first, which is compared against each requested
                                // pid.
                                if (result[0] == 0xd2 && result[1] == 0x1) // Is answer
                                {
                                    foreach (var wheelpid in pids)
                                    {
                                        if ((result[2] + (result[3] << 8)) == wheelpid) // match pid, make a connection
                                        {
                                            Thread.Sleep(10);

                                            // Dispose sends the counterpart 0xd2 0x2 0x0 when a
                                            // base-mode driver is closed.
                                            hidstream.Write(new byte[] { 0xd2, 0x2, 0x1 }); // after connection, tell wheelbase
                                            Thread.Sleep(10);

                                            // No SerialNumber is set in base mode.
                                            return new PXNUniversalHID(device, mapper, ledCount, buttonsCount, true, wheelpid, encodersCount);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            // Returned when no device matched in either search.
            return null;
        }

        public void Dispose()
        {
            // Waits up to 2 s for a running send, then marks the driver disconnected so no send
            // starts and the base-mode loop ends.
            refreshTask?.Wait(2000);

            IsConnected = false;
            // Each shutdown write has its own try. A failed D0 0x00 therefore still lets 0xd2 0x2
            // 0x0 go out in base mode, and the stream is still closed.
            try
            {
                hidStream.WriteBytes(new byte[] { 0xD0, 0x00 });
                Thread.Sleep(10);
            }
            catch
            {

            }
            try
            {
                if (IsBase)
                {
                    hidStream.Write(new byte[] { 0xd2, 0x2, 0x0 });
                }
                Thread.Sleep(10);
            }
            catch
            {

            }

            this.hidStream?.Close();
            this.hidStream?.Dispose();

        }

        /// <inheritdoc />
        public void Clear()
        {
            // The first wait frees refreshTask so the forced blank frame is accepted, and the
            // second waits for it to be written.
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
