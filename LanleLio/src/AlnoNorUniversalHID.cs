/*
 * Drives the LEDs of a HID device that uses 64-byte reports. The private constructor opens the
 * stream and reads firmware text from the LED device and, when asked, from a second controller
 * device. GetDevice picks the device whose serial number matches the request. SendLeds pushes each
 * frame on a background task, splitting the mapper's colours into packets of twenty LEDs and
 * ending with a separate three-byte report. SendLeds, Clear and Dispose share the refreshTask
 * field: a new frame starts only when no task is pending or the last one has ended, and Clear and
 * Dispose wait up to two seconds on it.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using SimHub;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace LanleLio
{
    public class AlnoNorUniversalHID : DriverBase, IDisposable, ILedButtonsDriver
    {
        /// <summary>
        /// Reused for every LED packet. Each packet rewrites the four header bytes and zeroes the
        /// rest before filling colours, so a short packet carries no colours left from an earlier,
        /// longer one.
        /// </summary>
        private byte[] reportBuffer = new byte[64];
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;
        /// <summary>
        /// Holds the frame send that is running. The task sets this back to null in its finally
        /// block, and that is how SendLeds knows a new frame may start.
        /// </summary>
        private Task refreshTask;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return this.mapper;
        }

        private AlnoNorUniversalHID(HidDevice device, IPhysicalMapper mapper, int? controllerPId, int controllerVid)
        {
            // If the device can't be opened, the constructor stops here and leaves mapper null and
            // FirmwareVersion unset. GetDevice still returns this instance.
            if (!device.TryOpen(out hidStream))
            {
                IsConnected = false;
                return;
            }

            // Despite its name, this is a list of labelled version parts. They are joined with a
            // comma at the end, for example "Leds X, Controller Y".
            var stringBuilder = new List<string>();
            try
            {
                // The three-byte request is written and one reply is read, waiting at most 500 ms.
                // A timeout throws, and its message is recorded in place of the version text.
                hidStream.ReadTimeout = 500;
                hidStream.Write(new byte[] { 0x02, 0x01, 0x03 }, 0, 3);
                var buttonReport = hidStream.Read();
                // The text starts at byte 2 and ends at the first 0 or carriage return (13), then
                // it is trimmed. For example, reply bytes [a, b, '1', '.', '0', 13, ...] give
                // "1.0".
                var currentLoadedVersion = new string(buttonReport.Skip(2).TakeWhile(i => i != 0).TakeWhile(i => i != 13).Select(i => (char)i).ToArray()).Trim();
                stringBuilder.Add("Leds " + currentLoadedVersion);
            }
            catch (Exception ex)
            {
                stringBuilder.Add("Leds " + ex.Message);
                Logging.Current.Error("Can't read firmware version from AlnoNor HID device " + ex.ToString());
            }

            // The controller is queried only when a controller PID was given. Its VID comes from
            // GetDevice, which falls back to the LED device's VID.
            if (controllerPId != null)
            {
                try
                {
                    // Takes the first controller interface with 64-byte output reports. If there
                    // is none, the null stream throws on the next line, the catch below records
                    // the message, and the LED part of the version is kept.
                    using (var controllerHidStream = HidSharp.DeviceList.Local.GetHidDevices(controllerVid, controllerPId.Value).FirstOrDefault(i => i.GetMaxOutputReportLength() == 64)?.Open())
                    {
                        
                        controllerHidStream.ReadTimeout = 500;
                        controllerHidStream.Write(new byte[] { 0x02, 0x01, 0x03 }, 0, 3);
                        var controllerReport = controllerHidStream.Read();
                        var controllerVersion = new string(controllerReport.Skip(2).TakeWhile(i => i != 0).TakeWhile(i => i != 13).Select(i => (char)i).ToArray()).Trim();
                        stringBuilder.Add("Controller " + controllerVersion);
                    }
                }
                catch (Exception ex)
                {
                    stringBuilder.Add("Controller " + ex.Message);
                    Logging.Current.Error("Can't read firmware version from AlnoNor Controller device " + ex.ToString());
                }



            }


            this.FirmwareVersion = string.Join(", ", stringBuilder);



            this.mapper = mapper;

        }
        /// <summary>
        /// Lists the HID interfaces for the VID/PID that have 64-byte output reports and records
        /// their serials in SerialNumbersStore. It returns a driver for the first interface the
        /// store accepts for requestedSerialNumber, or null if none match.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid, string requestedSerialNumber, int? controllerPID, int vid = 1240, int? controllerVID = null)
        {
            
            // Only interfaces whose output report is 64 bytes qualify, which matches the size of
            // reportBuffer.
            var devices = HidSharp.DeviceList.Local.GetHidDevices(vid, pid).Where(i => i.GetMaxOutputReportLength() == 64);
            SerialNumbersStore.AddSerialNumbers(devices);
            foreach (var device in devices) {
                if (SerialNumbersStore.IsMatchingSerialNumber(requestedSerialNumber, device))
                {
                    var res = new AlnoNorUniversalHID(device, mapper, controllerPID, controllerVID ?? vid);
                    res.SerialNumber = device != null ? SerialNumbersStore.GetSerialNumberSafe(device) : null;
                    return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Waits up to two seconds for a frame that is still being sent, so the task is not writing
        /// while the stream closes. If the wait times out, the close goes ahead anyway.
        /// </summary>
        public void Dispose()
        {
            this.refreshTask?.Wait(2000);
            IsConnected = false;
            hidStream?.Close();
            hidStream?.Dispose();

        }

        /// <summary>
        /// The first wait lets a running frame finish, so SendLeds' busy check doesn't skip the
        /// forced empty frame. The second wait gives the blank frame time to be written before
        /// Clear returns.
        /// </summary>
        public void Clear()
        {
            this.refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            this.refreshTask?.Wait(2000);
        }


        /// <summary>
        /// Returns true when a frame was started, or when disconnected and the state was only
        /// recorded. Returns false when nothing changed, a frame is still running, or the call
        /// threw. The write happens on the task, so true does not mean it succeeded. A failure
        /// there only logs and clears IsConnected.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if ((this.stateComparer.HasChanged(state)) || forceRefresh)
                {
                    // In any other status, such as running, this frame is dropped and its state is
                    // not recorded as the last one.
                    if (this.refreshTask == null || this.refreshTask?.Status == TaskStatus.RanToCompletion || this.refreshTask?.Status == TaskStatus.Faulted)
                    {
                        if (IsConnected)
                        {
                            this.refreshTask = Task.Run(() =>
                            {
                                try
                                {

                                    // Twenty LEDs at three bytes each, after a four-byte header,
                                    // fill exactly 64 bytes. When the mapper gives no count, the
                                    // default of 22 LEDs gives ceil(22/20) = 2 packets. Packet 0
                                    // carries LEDs 0-19; packet 1 carries LEDs 20-21 followed by
                                    // zeros.
                                    int ledsPerPacket = 20;
                                    int totalLeds = this.mapper.GetPhysicalLedCount() ?? 22;
                                    int numPackets = (int)Math.Ceiling((double)totalLeds / ledsPerPacket);
                                    for (int packet = 0; packet < numPackets; packet++)
                                    {
                                        int start = packet * ledsPerPacket;
                                        int count = Math.Min(ledsPerPacket, totalLeds - start);
                                        int pos = 0;
                                        // Three fixed bytes come first, then the packet index as a
                                        // byte. The rest is zeroed before the colours are written.
                                        reportBuffer[pos++] = 0x02;
                                        reportBuffer[pos++] = 0x02;
                                        reportBuffer[pos++] = 0x05;
                                        reportBuffer[pos++] = (byte)packet;
                                        Array.Clear(reportBuffer, pos, reportBuffer.Length - pos);
                                        for (int i = 0; i < count; i++)
                                        {
                                            // i + 20 * packet equals start + i, the physical LED
                                            // index across the whole frame.
                                            Color color = this.mapper.GetColor(i + 20 * packet, state, false);
                                            reportBuffer[pos++] = color.R;
                                            reportBuffer[pos++] = color.G;
                                            reportBuffer[pos++] = color.B;

                                        }
                                        this.hidStream.WriteTimeout = 500;
                                        this.hidStream.Write(reportBuffer);
                                    }
                                    // Sent once per frame, only after every colour packet has been
                                    // written.
                                    this.hidStream.Write(new byte[] { 0x02, 0x02, 0x01 }, 0, 3);
                                }
                                catch (Exception ex)
                                {
                                    Logging.Current.Error("Device connection lost (AlnoNorUniversalHID)");
                                    Logging.Current.Error(ex.ToString());
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Clearing the field lets the next SendLeds start a new frame.
                                    refreshTask = null;
                                }

                            });
                        }
                        // Recorded even when IsConnected is false and nothing was sent, so the
                        // comparer still treats this state as the last one.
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
