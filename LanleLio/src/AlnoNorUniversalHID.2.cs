/*
 * Drives an LED device over HID. GetDevice picks a device by vendor, product, 64-byte output
 * report and serial number, and the private constructor opens it and reads firmware strings from
 * it and, optionally, from a second controller device. SendLeds turns the mapper's colours into a
 * run of fixed-size reports and writes them from a background task, sharing one report buffer and
 * the refreshTask field with Clear and Dispose. Clear and Dispose wait on refreshTask first, so a
 * pending frame finishes before the stream is blanked or closed.
 */
using LanleLio.Base;
using LanleLio.HIDWrapper;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using LanleLio.Tools;
using HidSharp;
using HidSharp.Reports;
using HidSharp.Reports.Input;
using SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using TaltaZa.Extensions;
using TaltaZa.Extensions.Wrappers;

namespace LanleLio
{
    /// <summary>
    /// Driver for AlnoNor HID LED devices, found by vendor 0x04d8 and a 64-byte output report.
    /// Colours are sent on a background task so the caller never blocks on USB.
    /// </summary>
    public class AlnoNorUniversalHID : DriverBase, ILedButtonsDriver
    {
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;
        private Task refreshTask;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        /// <summary>
        /// Returns true when the state was accepted: either a send task was started, or the device
        /// is disconnected and the state is only recorded. Returns false when nothing changed, when
        /// a previous send is still running, or when an exception is thrown here.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {

                if (this.stateComparer.HasChanged(state) || forceRefresh)
                {
                    // A task that is still running, or was cancelled, blocks a new send. The state
                    // is then not recorded, so the same state counts as changed on the next call.
                    if ((refreshTask == null || refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted))
                    {
                        if (IsConnected)
                        {
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // Each report holds a 4-byte header plus 20 LEDs of 3 bytes
                                    // each, exactly 64 bytes. With the fallback of 22 LEDs there
                                    // are 2 packets: the first carries LEDs 0–19 and the second
                                    // LEDs 20–21.
                                    int deviceMaxLEDs = 20;
                                    int totalLEDs = mapper.GetPhysicalLedCount() ?? 22;
                                    int numPackets = (int)Math.Ceiling((double)totalLEDs / deviceMaxLEDs);

                                    for (int packetIndex = 0; packetIndex < numPackets; packetIndex++)
                                    {
                                        int currentOffset = packetIndex * deviceMaxLEDs;
                                        int currentLEDCount = Math.Min(deviceMaxLEDs, totalLEDs - currentOffset);

                                        int j = 0;

                                        reportBuffer[j++] = 0x02;
                                        reportBuffer[j++] = 0x02;
                                        reportBuffer[j++] = 0x05;
                                        // The fourth header byte is the packet number: 0 for LEDs
                                        // 0–19, 1 for LEDs 20–39, and so on.
                                        reportBuffer[j++] = (byte)packetIndex;

                                        // Zeroes the tail so a short last packet does not carry
                                        // colours left over from the previous packet.
                                        Array.Clear(reportBuffer, j, reportBuffer.Length - j);

                                        for (int i = 0; i < currentLEDCount; i++)
                                        {
                                            Color c = mapper.GetColor(i + (deviceMaxLEDs * packetIndex), state);
                                            reportBuffer[j++] = c.R;
                                            reportBuffer[j++] = c.G;
                                            reportBuffer[j++] = c.B;
                                        }

                                        // Each write may block for up to 500 ms; a timeout throws
                                        // into the catch below, which marks the device
                                        // disconnected.
                                        hidStream.WriteTimeout = 500;
                                        hidStream.Write(reportBuffer);
                                    }

                                    // A 3-byte report is written once, after all colour packets.
                                    hidStream.Write(new byte[] { 0x02, 0x02, 0x01 }, 0, 3);
                                }
                                catch (Exception ex)
                                {
                                    Logging.Current.Error("Device connection lost (AlnoNorUniversalHID)");
                                    Logging.Current.Error(ex.ToString());
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Clearing the field in finally lets the next SendLeds start a
                                    // new task, even after a failure.
                                    refreshTask = null;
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
                IsConnected = false;
                return false;
            }

            return false;
        }

        byte[] reportBuffer = new byte[64];

        /// <summary>
        /// If the stream cannot be opened, the constructor returns early with IsConnected false,
        /// leaving mapper and FirmwareVersion unset.
        /// </summary>
        private AlnoNorUniversalHID(HidDevice device, IPhysicalMapper mapper, int? controllerPId)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }

            var versions = new List<string>();

            try
            {
                this.hidStream.ReadTimeout = 500;
                hidStream.Write(new byte[] { 0x02, 0x01, 0x3 }, 0, 3);
                byte[] buffer = this.hidStream.Read();
                // The reply is read as text from its third byte, stopping at the first 0 or 0x0D
                // byte, then trimmed.
                versions.Add("Leds " + new string(buffer.Skip(2).TakeWhile(i => i != 0x0).TakeWhile(i => !i.Equals(0xd)).Select(i => (char)i).ToArray()).Trim());
            }
            catch (Exception x)
            {
                versions.Add("Leds " + x.Message);

                Logging.Current.Error("Can't read firmware version from AlnoNor HID device " + x.ToString());
            }

            if (controllerPId != null)
            {
                try
                {
                    // Opens the first device with the controller product id and a 64-byte output
                    // report. If none exists or the query fails, the exception message goes into
                    // the version string instead.
                    using (var newhid = DeviceList.Local.GetHidDevices(0x04d8, controllerPId.Value).Where((i) => i.GetMaxOutputReportLength() == 64).FirstOrDefault().Open())
                    {
                        newhid.ReadTimeout = 500;
                        newhid.Write(new byte[] { 0x02, 0x01, 0x3 }, 0, 3);
                        byte[] buffer = newhid.Read();
                        versions.Add("Controller " + new string(buffer.Skip(2).TakeWhile(i => i != 0x0).TakeWhile(i => !i.Equals(0xd)).Select(i => (char)i).ToArray()).Trim());
                    }
                }
                catch (Exception x)
                {
                    versions.Add("Controller " + x.Message);

                    Logging.Current.Error("Can't read firmware version from AlnoNor Controller device " + x.ToString());
                }
            }

            // Gives "Leds <version>, Controller <version>", or only the Leds part when
            // controllerPId is null.
            this.FirmwareVersion = string.Join(", ", versions);

            this.mapper = mapper;
        }

        /// <summary>
        /// Records the serial numbers of all matching devices, then builds a driver for the first
        /// device whose serial number matches requestedSerialNumber; returns null if none does.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid, string requestedSerialNumber, int? controllerPID)
        {
            var deviceList = DeviceList.Local.GetHidDevices(0x04d8, pid).Where((i) => i.GetMaxOutputReportLength() == 64);
            SerialNumbersStore.AddSerialNumbers(deviceList);
            foreach (var d in deviceList)
            {
                if (SerialNumbersStore.IsMatchingSerialNumber(requestedSerialNumber, d))
                {
                    return new AlnoNorUniversalHID(d, mapper, controllerPID) { SerialNumber = d != null ? SerialNumbersStore.GetSerialNumberSafe(d) : null };
                }
            }

            return null;
        }

        /// <summary>
        /// Waits up to 2 seconds for a send in flight before closing the stream it writes to.
        /// </summary>
        public void Dispose()
        {
            refreshTask?.Wait(2000);
            IsConnected = false;
            hidStream?.Close();
            hidStream?.Dispose();
        }

        public void Clear()
        {
            // Waits before and after the forced empty frame, so the frame is not skipped by a busy
            // task and has finished when Clear returns.
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
