/*
 * Drives a HID LED device with two LED groups: RPM LEDs take mapper indices 0 to rpmLEDsCount-1,
 * and the other LEDs take the indices after them. SendLeds runs each refresh on a background task
 * that sends the RPM group and then the other group. Each group is split into reports of up to 19
 * LEDs, with a draw flag on its last report. Only one refresh runs at a time, a failed refresh
 * marks the driver disconnected, and Dispose and Clear wait up to 2 seconds for a running refresh.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using static SimHub.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LanleLio
{
    public class VNMLEDsDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        private readonly HidDevice device;
        private readonly IPhysicalMapper mapper;
        private readonly int rpmLEDsCount;
        private readonly int otherLEDsCount;
        private HidStream hidStream;
        private byte[] reportBuffer = new byte[64];
        private Task refreshTask;
        const byte SIMHUB_MESSAGE_TYPE_RPM_LED = 0x01;
        const byte SIMHUB_MESSAGE_TYPE_OTHER_LED = 0x02;
        const byte HID_OUTPUT_SIMHUB_REPORTID = 0x2a;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        private VNMLEDsDriver(HidDevice device, IPhysicalMapper mapper, int rpmLEDsCount, int otherLEDsCount)
        {
            // If the stream cannot be opened the constructor returns early and leaves every field
            // unset.
            if (!device.TryOpen(out hidStream))
            {
                IsConnected = false;
                return;
            }

            this.device = device;
            this.mapper = mapper;
            this.rpmLEDsCount = rpmLEDsCount;
            this.otherLEDsCount = otherLEDsCount;
        }

        public static ILedButtonsDriver GetDevice(int vid, int pid, int rpmLEDsCount, int otherLEDsCount, IPhysicalMapper mapper)
        {
            // Only the first device with the given IDs is used.
            var device = DeviceList.Local
            .GetHidDevices(vid, pid)
            .FirstOrDefault();

            if (device != null)
                return new VNMLEDsDriver(device, mapper, rpmLEDsCount, otherLEDsCount) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(device) };

            return null;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if ((stateComparer.HasChanged(state) || forceRefresh))
                {
                    // Only one refresh runs at a time, and the task nulls refreshTask when done.
                    // If one is still running, the call falls through to return false without
                    // recording the state, so the next call sends it.
                    if (refreshTask == null || refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted)
                    {
                        // When disconnected nothing is sent, but the state is still recorded and
                        // true is returned.
                        if (IsConnected)
                        {
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // rpm leds
                                    SendPackets(state, SIMHUB_MESSAGE_TYPE_RPM_LED, 0, rpmLEDsCount, true);

                                    // other leds
                                    SendPackets(state, SIMHUB_MESSAGE_TYPE_OTHER_LED, rpmLEDsCount, otherLEDsCount, true);
                                }
                                catch (Exception e)
                                {
                                    Current.Error("Device connection lost (VNMLEDsDriver)");
                                    Current.Error(e.ToString());
                                    IsConnected = false;
                                }
                                finally
                                {
                                    refreshTask = null;
                                }
                            });
                        }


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
        /// offset shifts the mapper indices while startLed stays relative to the group. Example: 40
        /// other LEDs after 10 RPM LEDs give 3 reports starting at 0, 19 and 38 with 19, 19 and 2
        /// LEDs. They are colored from mapper index 10 onward, and the last report is flagged to
        /// draw. A group of 0 LEDs sends nothing.
        /// </summary>
        private void SendPackets(LedDeviceState state, byte typeMessageType, int offset, int totalLeds, bool canDraw)
        {
            int ledPerPacket = 19;
            int numPackets = (int)Math.Ceiling((double)totalLeds / ledPerPacket);

            for (int packetIndex = 0; packetIndex < numPackets; packetIndex++)
            {
                int startLed = packetIndex * ledPerPacket;
                int ledsInThisPacket = Math.Min(ledPerPacket, totalLeds - startLed);

                int byteIndex = 0;
                // 5 header bytes plus 19 LEDs at 3 bytes each end at byte 62 of the 64-byte
                // buffer.
                reportBuffer[byteIndex++] = HID_OUTPUT_SIMHUB_REPORTID;
                reportBuffer[byteIndex++] = typeMessageType;
                reportBuffer[byteIndex++] = (byte)((packetIndex == numPackets - 1 && canDraw) ? 0x01 : 0x00); // Flag Draw
                // Cast to a byte, so start positions past 255 wrap.
                reportBuffer[byteIndex++] = (byte)startLed; // Start LED
                reportBuffer[byteIndex++] = (byte)ledsInThisPacket; // Count

                // Clear the rest of the buffer
                Array.Clear(reportBuffer, byteIndex, reportBuffer.Length - byteIndex);

                // Set LED colors
                for (int j = 0; j < ledsInThisPacket; j++)
                {
                    var color = mapper.GetColor(j + startLed + offset, state);

                    reportBuffer[byteIndex++] = color.R;
                    reportBuffer[byteIndex++] = color.G;
                    reportBuffer[byteIndex++] = color.B;
                }              

                hidStream.Write(reportBuffer);
            }
        }

        public void Dispose()
        {
            refreshTask?.Wait(2000);
            // Marked disconnected before closing so no new refresh can be scheduled.
            IsConnected = false;

            hidStream?.Close();
            hidStream?.Dispose();
        }

        public void Clear()
        {
            // Waits so the empty state is not refused by a running refresh, then waits again so it
            // reaches the device before returning; each wait is capped at 2 seconds.
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
