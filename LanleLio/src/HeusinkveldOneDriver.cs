/*
 * Drives a nine-LED HID device. SendLeds turns the mapped colour of each LED into an index into
 * AvailableColors and writes those indices, with a brightness byte, as one 21-byte feature report
 * on a background task. GetDevice logs the HID capabilities of each device with the given vendor
 * and product ids, then opens the first one IsMatching accepts. Only one send runs at a time:
 * refreshTask holds the running send and is reset to null when it ends, and Dispose and Clear wait
 * on it before touching the stream.
 */
using LanleLio.Base;
using LanleLio.HIDWrapper;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaltaZa.Extensions;

#nullable enable

namespace LanleLio
{
    public class HeusinkveldOneDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        /// <summary>
        /// The buffer is REPORT_LENGTH + 1 = 21 bytes. Only the first 13 bytes are filled (4 header
        /// bytes plus 9 colour indices), and the rest stay zero.
        /// </summary>
        private const int REPORT_LENGTH = 20;

        private readonly IPhysicalMapper mapper;
        private IHIDStreamWrapper? hidStream;
        private Task? refreshTask;

        /// <summary>
        /// An entry's index is the byte written for an LED. Each channel is 0 or 255, so the eight
        /// entries cover every on/off mix of red, green and blue, and GetColorIndex finds a match
        /// for any colour.
        /// </summary>
        public static Color[] AvailableColors = new[] { Color.FromArgb(0, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255), Color.FromArgb(255, 255, 0), Color.FromArgb(0, 255, 255), Color.FromArgb(255, 0, 255), Color.FromArgb(255, 255, 255) };

        bool unlockBrightness = false;
        public bool UnlockBrightness
        {
            get => unlockBrightness;
            set
            {
                // Only a real change flags a resend. The next SendLeds then writes a report with
                // the new brightness ceiling even if the LED state is unchanged.
                if (unlockBrightness != value)
                {
                    unlockBrightness = value;
                    mustRefresh = true;
                }
            }
        }
        /// <summary>
        /// Set by the UnlockBrightness setter and cleared by SendLeds just before it starts a send.
        /// </summary>
        private bool mustRefresh = false;

        private static HidDeviceList list = new HidDeviceList(true);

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
                // Any of these three reasons leads to a send; otherwise nothing is written and
                // false is returned.
                if (stateComparer.HasChanged(state) || forceRefresh || mustRefresh)
                {
                    // A send still in progress blocks a new one. The call returns false without
                    // recording the state, so the comparer keeps the older state and a later call
                    // can still send the change.
                    if (refreshTask == null || refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted)
                    {
                        mustRefresh = false;
                        // When not connected, no report is written, but the state is still
                        // recorded and true is returned.
                        if (IsConnected)
                        {
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    var amountLedsPerReport = 9;

                                    // Create a buffer to store the data.
                                    byte[] report = new byte[REPORT_LENGTH + 1];
                                    var bufferIndex = 0;
                                    // Header: the LED count (9), two fixed bytes of 1, then the
                                    // brightness byte. The nine colour indices follow in bytes 4
                                    // to 12.
                                    report[bufferIndex++] = (byte)amountLedsPerReport;
                                    report[bufferIndex++] = 1;
                                    report[bufferIndex++] = 1;

                                    var maxBrightness = UnlockBrightness ? 31 : 18;
                                    // RpmBrightness is scaled to the current ceiling and
                                    // truncated: 0.5 gives 9 with the ceiling of 18, and 15 with
                                    // 31. Results outside 0 to the ceiling are clamped.
                                    var brightness = ((int)(state.RpmBrightness * maxBrightness)).Clamp(0, maxBrightness);
                                    report[bufferIndex++] = (byte)brightness;

                                    // Add all LEDS
                                    for (var ledReportOffset = 0; ledReportOffset < amountLedsPerReport; ledReportOffset++)
                                    {
                                        // Mapper indices 0 to 8 map one to one onto the nine
                                        // report slots.
                                        var mappedColor = this.mapper.GetColor(ledReportOffset, state);
                                        var mappedColorIndex = GetColorIndex(mappedColor);
                                        report[bufferIndex++] = mappedColorIndex;
                                    }

                                    hidStream.SetFeature(report);
                                    // Keeping the task alive 10 ms spaces consecutive reports,
                                    // because no new send can start until this task clears
                                    // refreshTask.
                                    Thread.Sleep(10);
                                }
                                catch (Exception ex)
                                {
                                    SimHub.Logging.Current.Error($"Device connection lost (HeusinkveldOneDriver)");
                                    SimHub.Logging.Current.Error(ex.ToString());

                                    // A failed write marks the device disconnected, after which
                                    // SendLeds stops starting sends.
                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Clearing the field lets the next SendLeds start a send.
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
                // An exception in the checks or while starting the task also counts as a lost
                // connection.
                IsConnected = false;
                return false;
            }

            return false;
        }

        private byte GetColorIndex(Color input)
        {
            // The colour is reduced to whether each channel is non-zero. For example, (200, 10, 0)
            // becomes (on, on, off) and matches yellow at index 4.
            var inputColor = (input.R > 0, input.G > 0, input.B > 0);
            for (byte index = 0; index < AvailableColors.Length; index++)
            {
                var color = HeusinkveldOneDriver.AvailableColors[index];

                var pinColor = (color.R > 0, color.G > 0, color.B > 0);
                if (inputColor.Item1 == pinColor.Item1 && inputColor.Item2 == pinColor.Item2 && inputColor.Item3 == pinColor.Item3)
                {
                    return index;
                }
            }
            // Reached only when no entry matches; index 0 is black.
            return 0;
        }

        /// <summary>
        /// If the stream cannot be opened, the driver stays disconnected and the constructor
        /// returns early.
        /// </summary>
        private HeusinkveldOneDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpenWrapper(out this.hidStream))
            {
                IsConnected = false;
                return;
            }

            this.mapper = mapper;
        }

        /// <summary>
        /// The product id of the wheel's LED interface, which GetDevice opens by default.
        /// </summary>
        public const int DefaultPID = 0x1008;

        public static ILedButtonsDriver? GetDevice(IPhysicalMapper mapper, int pid = DefaultPID)
        {
            // Enumeration goes through the shared static list, using vendor id 12471 and the
            // requested product id.
            var myDevices = list.GetHidDevices(12471, pid, new List<HIDWrapper.HidMock> { new HIDWrapper.HidMock("abc", "test") }).ToList();

            // This first pass only logs each device's HID capabilities. A device whose
            // capabilities cannot be read is logged and skipped, and nothing in this loop decides
            // which device is opened.
            foreach (var device in myDevices)
            {
                try
                {
                    var caps = HidNativeHelper.GetHIDCaps(device.DevicePath);
                    if (!caps.HasValue)
                    {
                        SimHub.Logging.Current.Info($"[HeusinkveldOne] Could not read HIDP_CAPS from {device.DevicePath}");
                        continue;
                    }
                    SimHub.Logging.Current.Info($"[HeusinkveldOne] Found {device.DevicePath}, HIDP_CAPS UsagePage=0x{caps.Value.UsagePage:X4}, Usage=0x{caps.Value.Usage:X4}, " +
                        $"InLen={caps.Value.InputReportByteLength}, OutLen={caps.Value.OutputReportByteLength}, FeatLen={caps.Value.FeatureReportByteLength}");
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Info($"[HeusinkveldOne] Could not read HIDP_CAPS from {device.DevicePath}: {ex.Message}");
                    continue;
                }
            }

            foreach (var device in myDevices)
            {
                // The first device for which IsMatching returns true for 0x0001 and 0x0004 is
                // opened and the rest are ignored; null is returned when none matches.
                if (HidNativeHelper.IsMatching(device, 0x0001, 0x0004))
                {
                    SimHub.Logging.Current.Info($"[HeusinkveldOne] Connecting to {device.DevicePath}");
                    return new HeusinkveldOneDriver(device, mapper)
                    {
                        SerialNumber = SerialNumbersStore.GetSerialNumberSafe(device)
                    };
                }
            }
            return null;
        }

        public void Dispose()
        {
            // Waiting up to 2 s lets a running send finish before the stream is closed, and
            // setting IsConnected false keeps SendLeds from starting new sends.
            refreshTask?.Wait(2000);
            IsConnected = false;
            this.hidStream?.Close();
            this.hidStream?.Dispose();
            this.hidStream = null;
        }

        /// <inheritdoc />
        public void Clear()
        {
            // The first wait frees refreshTask so the forced blank frame is not refused, and the
            // second waits for that frame to be written. If a send outlasts 2 s, SendLeds refuses
            // and nothing is cleared.
            refreshTask?.Wait(2000);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }

        private class SimpleColor
        {
            public int ColorCode { get; set; }

            public int Brightness { get; set; }
        }
    }
}
