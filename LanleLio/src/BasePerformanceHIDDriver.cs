/*
 * Drives LEDs on a HID device found by a fixed VID and the given PID. Frames go out on a
 * background task in 64-byte reports of up to fifteen LEDs each. Each LED entry carries its
 * running index and its RGB bytes, and the frame's last packet uses a different command byte.
 * SendLeds, Clear and Dispose use refreshTask to keep frames from overlapping.
 * GetConnectedHardwareId returns the path of the opened device.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using SimHub;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace LanleLio
{
    public class BasePerformanceHIDDriver : DriverBase, IDisposable, ILedButtonsDriver, IHardwareIdProvider
    {
        public string GetConnectedHardwareId()
        {
            return hidStream?.Device?.DevicePath;
        }
        public IPhysicalMapper GetPhysicalMapper()
        {
            return this.mapper;
        }
        /// <summary>
        /// One buffer is reused for all packets of a frame. Everything past the header is zeroed
        /// for each packet.
        /// </summary>
        private byte[] reportBuffer = new byte[64];
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;
        private Task refreshTask;
        private BasePerformanceHIDDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpen(out hidStream))
            {
                IsConnected = false;
                return;
            }
            this.mapper = mapper;
        }
        /// <summary>
        /// Returns a driver for the first HID interface with the given PID under the fixed VID, or
        /// null when none is present. No serial number is used to choose, and the instance is
        /// returned even if opening failed.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid)
        {
            var device = HidSharp.DeviceList.Local.GetHidDevices(39175, pid).FirstOrDefault();
            if (device != null)
            {
                var res = new BasePerformanceHIDDriver(device, mapper);
                res.SerialNumber = SerialNumbersStore.GetSerialNumberSafe(device);
                return res;
            }

            return null;
        }

        public void Dispose()
        {
            this.refreshTask?.Wait(2000);
            IsConnected = false;
            hidStream?.Close();
            hidStream?.Dispose();

        }

        /// <summary>
        /// Waits as Dispose does, forces an empty frame, then waits again so the blank frame is
        /// written before Clear returns.
        /// </summary>
        public void Clear()
        {
            this.refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            this.refreshTask?.Wait(2000);
        }


        /// <summary>
        /// Returns true when a frame was started, or when disconnected and the state was recorded.
        /// Returns false when the state is unchanged, a send is still busy, or an exception occurs.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if ((this.stateComparer.HasChanged(state)) || forceRefresh)
                {
                    if (this.refreshTask == null || this.refreshTask?.Status == TaskStatus.RanToCompletion || this.refreshTask?.Status == TaskStatus.Faulted)
                    {
                        if (IsConnected)
                        {
                            this.refreshTask = Task.Run(() =>
                            {
                                try
                                {

                                    // Fifteen LEDs at four bytes each, plus a three-byte header
                                    // and one trailer byte, make 64 bytes. The fallback of 120
                                    // LEDs gives 8 full packets. For 17 LEDs there would be 2
                                    // packets, the second with count 2.
                                    int ledsPerPacket = 15;
                                    int totalLeds = this.mapper.GetPhysicalLedCount() ?? 120;
                                    int numPackets = (int)Math.Ceiling((double)totalLeds / ledsPerPacket);
                                    // This index runs across every packet of the frame, so each
                                    // entry carries its frame-wide index. The byte cast truncates
                                    // indexes above 255.
                                    int ledIndex = 0;
                                    for (int packet = 0; packet < numPackets; packet++)
                                    {
                                        int start = packet * ledsPerPacket;
                                        int count = Math.Min(ledsPerPacket, totalLeds - start);
                                        int pos = 0;
                                        reportBuffer[pos++] = 0x00;
                                        // The command byte is 0x73 only on the final packet and
                                        // 0x72 on all the others. count says how many four-byte
                                        // entries follow.
                                        reportBuffer[pos++] = (byte)(packet == numPackets - 1 ? 0x73 : 0x72);
                                        reportBuffer[pos++] = (byte)count;
                                        Array.Clear(reportBuffer, pos, reportBuffer.Length - pos);
                                        for (int i = 0; i < count; i++)
                                        {
                                            Color color = this.mapper.GetColor(i + start, state, false);
                                            reportBuffer[pos++] = (byte)(ledIndex++);
                                            reportBuffer[pos++] = color.R;
                                            reportBuffer[pos++] = color.G;
                                            reportBuffer[pos++] = color.B;
                                        }
                                        // The trailer byte goes right after the last entry, so its
                                        // position moves with count. In a full packet it lands at
                                        // byte 63.
                                        reportBuffer[pos++] = 0x47;
                                        hidStream.Write(reportBuffer);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.Current.Error("Device connection lost (SimtutecHIDDriver)");
                                    Logging.Current.Error(ex.ToString());
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Clearing the field lets the next SendLeds start a frame.
                                    refreshTask = null;
                                }

                            });
                        }
                        // Recorded even when disconnected and no task was started.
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
    }
}
