using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using SimHub.Logging;
using System;
using System.Drawing;
using System.Linq;

namespace LanleLio
{
    /// <summary>
    /// Driver for VNM LEDs. The RPM strip and the other LEDs are sent as two separate packet
    /// groups, each indexed from its own start.
    /// </summary>
    public class VNMLEDsDriver : DriverBase, ILedButtonsDriver
    {
        private readonly HidDevice device;
        private readonly IPhysicalMapper mapper;
        private readonly int rpmLEDsCount;
        private readonly int otherLEDsCount;
        private HidStream hidStream;
        private System.Threading.Tasks.Task refreshTask;

        private byte[] reportBuffer = new byte[64];

        // Message types for HID OUTPUT from SimHub app
        private const byte SIMHUB_MESSAGE_TYPE_RPM_LED = 0x01;
        private const byte SIMHUB_MESSAGE_TYPE_OTHER_LED = 0x02;
        private const byte HID_OUTPUT_SIMHUB_REPORTID = 0x2A; // 42 decimal



        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (this.stateComparer.HasChanged(state) || forceRefresh)
                {
                    if ((refreshTask == null || refreshTask?.Status == System.Threading.Tasks.TaskStatus.RanToCompletion || refreshTask?.Status == System.Threading.Tasks.TaskStatus.Faulted))
                    {
                        if (IsConnected)
                        {
                            refreshTask = System.Threading.Tasks.Task.Run(() =>
                            {
                                try
                                {
                                    // --- Process RPM LEDs (Message Type 0x01) ---
                                    SendPackets(state, SIMHUB_MESSAGE_TYPE_RPM_LED, 0, rpmLEDsCount, true);
                                    // The other LEDs come after the RPM LEDs in the mapper's
                                    // indexing, so their base index is rpmLEDsCount.
                                    SendPackets(state, SIMHUB_MESSAGE_TYPE_OTHER_LED, rpmLEDsCount, otherLEDsCount, true);
                                }
                                catch (Exception ex)
                                {
                                    Logging.Current.Error("Device connection lost (VNMLEDsDriver)");
                                    Logging.Current.Error(ex.ToString());
                                    IsConnected = false;
                                }
                                finally
                                {
                                    refreshTask = null;
                                }
                            });
                        }

                        // Recorded even when the send was skipped because the device was
                        // disconnected.
                        this.stateComparer.SetLastState(state);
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

        /// <param name="state">The current state of the LED device.</param>
        /// <param name="typeMessageType">The message type (0x01 for RPM LEDs, 0x02 for other LEDs).</param>
        /// <param name="offset">Offset for LED indexing. For RPM LEDs, this is 0. For other LEDs, it's rpmLEDsCount.</param>
        /// <param name="totalLeds">The total number of LEDs to write in this packet sequence (rpmLEDsCount or otherLEDsCount).</param>
        private void SendPackets(LedDeviceState state, byte typeMessageType, int offset, int totalLeds, bool canDraw)
        {
            // 19 LEDs per packet: 5 header bytes + 57 = 62, which fits in 64. For example, 40 LEDs
            // go as 3 packets with offsets 0, 19 and 38, the last holding 2 LEDs.
            int maxLedsPerPacket = 19;
            // A group with 0 LEDs sends no packets, so no draw flag is sent for it either.
            int numPackets = (int)Math.Ceiling((double)totalLeds / maxLedsPerPacket);

            for (int packetIndex = 0; packetIndex < numPackets; packetIndex++)
            {
                int currentOffset = packetIndex * maxLedsPerPacket;
                int currentLedCount = Math.Min(maxLedsPerPacket, totalLeds - currentOffset);

                int bufferIndex = 0;

                // Position 0: Constant (42)
                reportBuffer[bufferIndex++] = HID_OUTPUT_SIMHUB_REPORTID;

                // Position 1: Type Message (0x01 for RPM LEDs, 0x02 for other LEDs)
                reportBuffer[bufferIndex++] = typeMessageType;

                // Position 2: Draw? (0x01 if this is the last packet in the sequence, 0x00 otherwise)
                reportBuffer[bufferIndex++] = (byte)((packetIndex == numPackets - 1) && canDraw ? 0x01 : 0x00);

                // Position 3: Offset num of leds from the begining of this group of leds (group is for RPM or other LEDs, not both)
                reportBuffer[bufferIndex++] = (byte)(currentOffset);

                // Position 4: Number of data leds sent in this packet (p)
                reportBuffer[bufferIndex++] = (byte)(currentLedCount);

                // The tail is zeroed so a short last packet carries no colour bytes left from the
                // previous packet.
                Array.Clear(reportBuffer, bufferIndex, reportBuffer.Length - bufferIndex);

                // Position 5: R Led 0
                // Position 6: G Led 0
                // Position 7: B Led 0
                // Position n-1: R Led n
                // Position n: G Led n
                // Position n+1: B Led n
                for (int i = 0; i < currentLedCount; i++)
                {
                    // The device gets offsets relative to the group, but the mapper index also
                    // adds the group's base.
                    Color c = mapper.GetColor(i + currentOffset + offset, state);
                    reportBuffer[bufferIndex++] = c.R;
                    reportBuffer[bufferIndex++] = c.G;
                    reportBuffer[bufferIndex++] = c.B;
                }

                hidStream.Write(reportBuffer);
            }
        }

        /// <summary>
        /// When TryOpen fails, the mapper and LED counts stay unset and the driver reports as
        /// disconnected.
        /// </summary>
        private VNMLEDsDriver(HidDevice device, IPhysicalMapper mapper, int rpmLEDsCount, int otherLEDsCount)
        {
            if (!device.TryOpen(out this.hidStream))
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
            var dev = DeviceList.Local.GetHidDevices(vid, pid).FirstOrDefault();
            return dev != null ? new VNMLEDsDriver(dev, mapper, rpmLEDsCount, otherLEDsCount) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(dev) } : null;
        }

        public void Dispose()
        {
            this.refreshTask?.Wait(2000);
            IsConnected = false;
            hidStream?.Close();
            hidStream?.Dispose();
        }

        public void Clear()
        {
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
