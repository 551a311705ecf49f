/*
 * Drives LEDs on a HID wheel through feature reports and reads encoder positions from its input
 * reports. The constructor opens the device, sends a take-control report, builds an input parser
 * for report id 1 and starts PollThread. PollThread reads reports while IsConnected and stores up
 * to four encoder positions. A changed position sets settingsChanged, so the next SendLeds redraws
 * even when the LED state is unchanged; with UseAbsoluteEncodersLights, those positions choose
 * which ring LED shows the encoder's colour. Sends run on a background task that shares
 * reportBuffer with TakeControl and ReleaseControl, and Dispose waits on that task before
 * releasing control and closing the stream.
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
using System.Threading;
using System.Threading.Tasks;
using TaltaZa.Extensions;
using TaltaZa.Extensions.Wrappers;

namespace LanleLio
{
    public class SimagicWheelDriver : DriverBase, ILedButtonsDriver, ISimagicEncoders
    {
        private readonly IPhysicalMapper mapper;
        private readonly int totalLedCount;
        private readonly int[] encoderStartPositions;
        public Thread PollThread { get; }
        public int AbsoluteEncodersLightsOffset { get; set; }
        public bool UseAbsoluteEncodersLights { get; set; }
        public ReportDescriptor ReportStructure { get; }

        private IHIDStreamWrapper hidStream;
        private Task refreshTask;
        private int WaitDelay;
        private DeviceItemInputParser _inputParser;
        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        /// <summary>
        /// With the default waitDelay of 0, no pause is made. Otherwise it sleeps that many
        /// milliseconds after taking control and after each packet.
        /// </summary>
        private void Wait()
        {
            if (WaitDelay > 0)
            {
                System.Threading.Thread.Sleep(this.WaitDelay);
            }
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                // settingsChanged forces a redraw for encoder or settings changes that the state
                // comparer does not see.
                if (this.stateComparer.HasChanged(state) || forceRefresh || settingsChanged)
                {
                    if ((refreshTask == null || refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted))
                    {
                        if (IsConnected)
                        {
                            // Cleared before the task starts, so a change reported while the task
                            // runs triggers another redraw.
                            this.settingsChanged = false;
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // Control is requested again before every frame, not only in
                                    // the constructor.
                                    TakeControl();
                                    Wait();

                                    // Each packet carries a 9-byte header and 4 bytes per LED
                                    // (index, R, G, B), so 13 LEDs fill 61 of the 65 bytes. With
                                    // totalLedCount 30 there are 3 packets of 13, 13 and 4 LEDs.
                                    int deviceMaxLEDs = 13;
                                    int totalLEDs = this.totalLedCount;
                                    int numPackets = (int)Math.Ceiling((double)totalLEDs / deviceMaxLEDs);

                                    for (int packetIndex = 0; packetIndex < numPackets; packetIndex++)
                                    {
                                        int currentOffset = packetIndex * deviceMaxLEDs;
                                        int currentLEDCount = Math.Min(deviceMaxLEDs, totalLEDs - currentOffset);

                                        int j = 0;

                                        reportBuffer[j++] = 0xF0; // HID Report ID
                                        reportBuffer[j++] = 0x0;
                                        reportBuffer[j++] = 0x0;
                                        reportBuffer[j++] = 0x0;
                                        reportBuffer[j++] = 0x0;
                                        reportBuffer[j++] = 0x0;
                                        reportBuffer[j++] = 0xEC;
                                        reportBuffer[j++] = 0x03;
                                        // The ninth byte is this packet's LED count; the LED
                                        // indexes themselves go in the body.
                                        reportBuffer[j++] = (byte)currentLEDCount;

                                        Array.Clear(reportBuffer, j, reportBuffer.Length - j);

                                        for (int i = 0; i < currentLEDCount; i++)
                                        {
                                            int realIndex = i + (deviceMaxLEDs * packetIndex);
                                            Color c = mapper.GetColor(realIndex, state);

                                            // Each encoder owns 12 LEDs, starting at its start
                                            // position. The LED at (position +
                                            // AbsoluteEncodersLightsOffset) mod 12 is repainted
                                            // with the colour of a mapper index reserved for that
                                            // encoder at the end. Example: start 24, position 5
                                            // and offset 2 give LED 31; with 40 physical LEDs and
                                            // 2 encoders, encoder 1 uses index 39. A position of
                                            // -1 with offset 0 gives -1, which matches no LED.
                                            if (UseAbsoluteEncodersLights)
                                            {
                                                for (int e = 0; e < this.encoderStartPositions.Length; e++)
                                                {
                                                    var encoderRelativeIndex = realIndex - encoderStartPositions[e];

                                                    if ((encoderRelativeIndex >= 0 && encoderRelativeIndex < 12) && (this.encodersPositions[e] + this.AbsoluteEncodersLightsOffset) % 12 == encoderRelativeIndex)
                                                    {
                                                        var encoderphysicalIndex = (mapper.GetPhysicalLedCount() ?? 0) - this.encoderStartPositions.Length + e;
                                                        c = mapper.GetColor(encoderphysicalIndex, state);
                                                    }
                                                }
                                            }

                                            // The LED's absolute index is written, so packets need
                                            // no offset field.
                                            reportBuffer[j++] = (byte)realIndex;
                                            reportBuffer[j++] = c.R;
                                            reportBuffer[j++] = c.G;
                                            reportBuffer[j++] = c.B;
                                        }

                                        hidStream.SetFeature(reportBuffer);
                                        Wait();
                                    }
                                }
                                catch (Exception x)
                                {
                                    Logging.Current.Error("Device connection lost (SimagicGTNeoDriver)");
                                    Logging.Current.Error(x.ToString());
                                    IsConnected = false;
                                }
                                finally
                                {
                                    refreshTask = null;
                                }
                            });
                        }
                    }
                    else
                    {
                        // As in the AlnoNor driver, not recorded while the previous send is busy.
                        return false;
                    }

                    this.stateComparer.SetLastState(state);
                    return true;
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
        /// TakeControl and ReleaseControl differ only in the last header byte, 1 or 0, and
        /// overwrite just the first 9 bytes of the shared buffer.
        /// </summary>
        private void TakeControl()
        {
            int j = 0;

            reportBuffer[j++] = 0xF0; // HID Report ID
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0xEC;
            reportBuffer[j++] = 0x02;
            reportBuffer[j++] = 1;

            hidStream.SetFeature(reportBuffer);
        }
        private void ReleaseControl()
        {
            int j = 0;

            reportBuffer[j++] = 0xF0; // HID Report ID
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0x0;
            reportBuffer[j++] = 0xEC;
            reportBuffer[j++] = 0x2;
            reportBuffer[j++] = 0;

            hidStream.SetFeature(reportBuffer);
        }

        /// <summary>
        /// Shared by TakeControl, ReleaseControl and the send task.
        /// </summary>
        byte[] reportBuffer = new byte[65];
        byte[] olddata = new byte[0];
        /// <summary>
        /// One entry per encoder. -1 means no valid position, which is also what a report with bit
        /// 7 set yields.
        /// </summary>
        List<int> encodersPositions = new List<int> { -1, -1, -1, -1 };
        /// <summary>
        /// -2 means the encoder field has not been searched yet; -1 means it was searched and not
        /// found.
        /// </summary>
        int parserIndex = -2;
        /// <summary>
        /// Starts true, so the first SendLeds always draws.
        /// </summary>
        bool settingsChanged = true;

        private SimagicWheelDriver(HidDevice device, IPhysicalMapper mapper, int totalLedCount, int[] encoderStartPositions, int waitDelay)
        {
            if (!device.TryOpenWrapper(out this.hidStream))
            {
                IsConnected = false;
                return;
            }
            this.mapper = mapper;
            this.totalLedCount = totalLedCount;
            // A null array becomes empty, which turns off the encoder-light substitution.
            this.encoderStartPositions = encoderStartPositions != null ? encoderStartPositions : new int[0];
            this.WaitDelay = waitDelay;

            try
            {
                TakeControl();
                ReportStructure = device.GetReportDescriptor();
                // The parser comes from the first device item; the second assignment takes effect
                // only if this one left it null.
                _inputParser = _inputParser != null ? _inputParser : ReportStructure.DeviceItems.FirstOrDefault().CreateDeviceItemInputParser();
                InputReport = ReportStructure.GetReport(ReportType.Input, 1);
                _inputParser = _inputParser != null ? _inputParser : InputReport.DeviceItem.CreateDeviceItemInputParser();

            }
            catch
            {
                // The failure is rethrown, so GetDevice passes it to its caller and no poll thread
                // is started.
                IsConnected = false;
                throw;
            }


            // Started last, once the parser and InputReport exist, since PollData uses both.
            PollThread = new Thread(PollData);
            PollThread.Start();
        }

        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid, int totalLedCount, int[] encoderStartPositions, int waitDelay = 0)
        {
            // Takes the first device with vendor id 13936 and the given product id, ignoring
            // serial numbers; returns null if none is present.
            var dev = (DeviceList.Local.GetHidDevices(13936, pid).ToList()).FirstOrDefault();
            return dev != null ? new SimagicWheelDriver(dev, mapper, totalLedCount, encoderStartPositions, waitDelay) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(dev) } : null;
        }

        public HidSharp.Reports.Report InputReport { get; }

        void PollData()
        {
            byte[] buffer = null;

            // The loop ends only when IsConnected turns false, through an I/O or dispose error
            // here, a failing send, or Dispose.
            while (IsConnected)
            {
                try
                {
                    buffer = hidStream.Read();

                    if (buffer != null)
                    {
                        if (buffer.Length != 0)
                        {
                            // Only reports with id 1 are parsed, and reports equal to olddata are
                            // skipped.
                            if (buffer[0] == 1)
                            {
                                if (!buffer.SequenceEqual(olddata))
                                {
                                    _inputParser.TryParseReport(buffer, 0, InputReport);

                                    // The field is located once, on the first parsed report: it is
                                    // the first value whose first usage lies in usage page 0xFF00
                                    // with a usage id below 0x100.
                                    if (parserIndex == -2)
                                    {
                                        parserIndex = -1;
                                        for (int i = 0; i < _inputParser.ValueCount; i++)
                                        {
                                            DataValue v = _inputParser.GetValue(i);

                                            if ((v.Usages.FirstOrDefault() & 0xffffff00) == 0xFF000000)
                                            {
                                                parserIndex = i;
                                                break;
                                            }
                                        }
                                    }

                                    if (parserIndex > 0)
                                    {
                                        DataValue v = _inputParser.GetValue(parserIndex);
                                        // The field is read as one-bit values, eight per encoder
                                        // byte; a 32-element field gives 4 bytes, one per entry of
                                        // encodersPositions.
                                        var bytesCount = v.DataItem.ElementCount / 8;

                                        for (int u = 0; u < bytesCount; u++)
                                        {
                                            var val = -1;
                                            byte buff = 0;
                                            for (int i = 0; i < 8; i++)
                                            {
                                                // Value parserIndex + 8u + i becomes bit i of byte
                                                // u.
                                                if (_inputParser.GetValue(parserIndex + (u * 8) + i).GetPhysicalValue() > 0)
                                                {
                                                    buff |= (byte)(1 << i);
                                                }
                                            }

                                            // Bit 7 set marks the encoder as invalid; otherwise
                                            // the low 4 bits are the position. Example: 0x05 gives
                                            // 5, and 0x85 gives -1.
                                            bool mask = (buff & 0x80) == 0;

                                            byte ren = 0;
                                            ren = (byte)(buff & 0x0F);

                                            val = mask ? (int)ren : -1;

                                            if (this.encodersPositions[u] != val)
                                            {
                                                this.encodersPositions[u] = val;

                                                // Only an actual change flags a redraw, so a steady
                                                // encoder does not force repeated sends.
                                                SettingsChanged();
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
                {
                    // The device is gone; the loop ends here.
                    IsConnected = false;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored positions.
        /// </summary>
        public int[] GetEncodersPositions()
        {
            return this.encodersPositions.ToArray();
        }

        public void Dispose()
        {
            // Waits for a running send before ReleaseControl reuses reportBuffer and the stream is
            // closed.
            this.refreshTask?.Wait(2000);

            try
            {
                // Control is released only while still connected. Any failure is ignored so that
                // the stream is still closed.
                if (IsConnected)
                {
                    ReleaseControl();
                }
            }
            catch { }

            IsConnected = false;
            hidStream?.Close();
            hidStream?.Dispose();
        }

        public void Clear()
        {
            refreshTask?.Wait(2000);
            // The waits on both sides keep the empty frame from being dropped by a busy task and
            // make sure it has finished on return.
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }

        public void SettingsChanged()
        {
            // Called by PollData on encoder changes and also public for outside callers; SendLeds
            // reads the flag and clears it.
            settingsChanged = true;
        }
    }
}
