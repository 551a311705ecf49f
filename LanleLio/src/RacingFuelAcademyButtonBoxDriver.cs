/*
 * Drives a HID button box over one stream. The setters record gear, screen brightness and button
 * brightness along with change flags. SendLeds turns those flags, plus the mapped colours of 9
 * LEDs, into separate reports written from a background task. SendLeds starts at most one task per
 * call: the task writes each pending setting report and clears its flag, then, if the LED state
 * changed or a refresh was forced, writes a 0x04 report followed by the 29-byte LED frame. A
 * failed write logs the error and clears IsConnected, and while it stays false SendLeds starts no
 * task. GetDevice opens the first matching device, Clear sends a blank frame, and Dispose waits
 * for the task, sends a 0x06 report and closes the stream.
 */
using System;
using System.Drawing;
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
    /// Button box with a gear display, screen and button brightness, and 9 RGB LEDs. Each setting
    /// is sent in its own 28-byte report.
    /// </summary>
    public class RacingFuelAcademyButtonBoxDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        /// <summary>
        /// Supplies the colour for each LED index. It stays null when the device fails to open, but
        /// IsConnected is then set false, so the task that calls GetColor is never started.
        /// </summary>
        private readonly IPhysicalMapper mapper;
        /// <summary>
        /// Opened by the constructor and shared by the background task and Dispose; every report
        /// goes through it.
        /// </summary>
        private HidStream hidStream;

        /// <summary>
        /// The one background write in flight, or null. SendLeds starts a new one only when this is
        /// null or has finished, and the task sets it back to null in its finally block.
        /// </summary>
        private Task refreshTask;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        /// <summary>
        /// Returns true when the guard passes, even if no task starts because the device is
        /// disconnected. Returns false when nothing changed, a previous write is still running, or
        /// an exception is thrown on the calling thread. Errors inside the task never affect the
        /// return value; they only clear IsConnected.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                // Pending gear or brightness changes trigger a refresh even when the LED state is
                // unchanged.
                var forceGearRefresh = lastGearChanged || lastScreenBrightnessChanged || lastButtonsBrightnessChanged;

                // Evaluated once here and captured by the task, so the task's decision to write
                // the LED frame matches the comparison made at call time.
                var stateChanged = stateComparer.HasChanged(state);
                if (stateChanged || forceRefresh || forceGearRefresh)
                {
                    // While a task is still running, the whole branch is skipped and the call
                    // falls through to return false, so that state is not recorded either.
                    if (refreshTask == null || (refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted))
                    {
                        if (IsConnected)
                        {
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // Settings reports use id 0 followed by a selector byte: 0x02
                                    // for gear, 0x05 for screen brightness and 0x03 for button
                                    // brightness.
                                    if (lastGearChanged)
                                    {
                                        // For example, gear "N" gives 0x00 0x02 0x0A followed by
                                        // 25 zero bytes.
                                        byte[] lastGear_report = new byte[28];
                                        lastGear_report[0] = 0x00;
                                        lastGear_report[1] = 0x02;
                                        lastGear_report[2] = gearToByte(lastGear);
                                        hidStream.Write(lastGear_report);

                                        // Cleared only after the write returns, so a write that
                                        // throws leaves the flag set, and the gear goes out again
                                        // on the next task.
                                        lastGearChanged = false;
                                    }
                                    if (lastScreenBrightnessChanged)
                                    {
                                        byte[] lastScreenBrightness_report = new byte[28];
                                        lastScreenBrightness_report[0] = 0x00;
                                        lastScreenBrightness_report[1] = 0x05;
                                        // The brightness value is cut to one byte, so values above
                                        // 255 wrap.
                                        lastScreenBrightness_report[2] = (byte)lastScreenBrightness;
                                        hidStream.Write(lastScreenBrightness_report);

                                        lastScreenBrightnessChanged = false;
                                    }
                                    if (lastButtonsBrightnessChanged)
                                    {
                                        byte[] lastButtonsBrightness_report = new byte[28];
                                        lastButtonsBrightness_report[0] = 0x00;
                                        lastButtonsBrightness_report[1] = 0x03;
                                        lastButtonsBrightness_report[2] = (byte)lastButtonsBrightness;
                                        hidStream.Write(lastButtonsBrightness_report);

                                        lastButtonsBrightnessChanged = false;
                                    }

                                    if (stateChanged || forceRefresh)
                                    {
                                        // reportBuffer is reused between frames. Bytes 0 and 1 are
                                        // rewritten and the 27 colour bytes overwrite the rest, so
                                        // nothing from an earlier frame remains.
                                        var ledCount = 9;
                                        var i = 0;

                                        reportBuffer[i++] = 0;
                                        reportBuffer[i++] = 0x01;

                                        // A short 0x04 report with value 0x64 (100) is sent before
                                        // every LED frame.
                                        hidStream?.Write(new byte[] { 0x00, 0x04, 0x64 });


                                        // The LED frame uses selector 0x01, then 9 LEDs of R,G,B
                                        // for 29 bytes in total.
                                        for (var index = 0; index < ledCount; index++)
                                        {
                                            var color = mapper.GetColor(index, state, false);

                                            reportBuffer[i++] = color.R;
                                            reportBuffer[i++] = color.G;
                                            reportBuffer[i++] = color.B;
                                        }

                                        // The whole 29-byte buffer is written, one byte longer
                                        // than the 28-byte setting reports.
                                        hidStream.Write(reportBuffer);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any write failure is treated as a lost device: the error is
                                    // logged and IsConnected is cleared, so later SendLeds calls
                                    // start no task.
                                    Current.Error("Device connection lost (RacingFuelAcademyButtonBoxDriver)");
                                    Current.Error(e.ToString());

                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Runs on success and on failure, so a finished task never
                                    // blocks the next SendLeds.
                                    refreshTask = null;
                                }

                            });
                        }
                        // Recorded even when no task started, so an unchanged state is not resent
                        // next call.
                        stateComparer.SetLastState(state);
                        return true;

                    }
                }
            }
            catch (Exception)
            {
                // Only exceptions on the calling thread land here, for example from HasChanged or
                // SetLastState; errors inside the task are handled there.
                IsConnected = false;
                return false;
            }

            // Reached when nothing changed, nothing was forced and no setting is pending, or when
            // a write is still running.
            return false;
        }

        /// <summary>
        /// Null, blank or unrecognised gears send 0. "1".."9" send 1..9, "N" sends 10 and "R" sends
        /// 11.
        /// </summary>
        private byte gearToByte(string lastGear)
        {
            if (string.IsNullOrWhiteSpace(lastGear))
            {
                return 0x00;
            }

            if (lastGear == "R")
            {
                return 11;
            }
            else if (lastGear == "N")
            {
                return 10;
            }
            else if (lastGear.Length == 1 && lastGear[0] >= '1' && lastGear[0] <= '9')
            {
                // For example, "3" gives ('3' - '1') + 1 = 3.
                return (byte)((lastGear[0] - '1') + 1);
            }
            else
            {
                return 0x00;
            }
        }
        /// <summary>
        /// 29 bytes: report id, selector 0x01, then 9 × 3 colour bytes.
        /// </summary>
        private byte[] reportBuffer = new byte[29];
        private int lastScreenBrightness = 100;
        private int lastButtonsBrightness = 100;
        /// <summary>
        /// All three flags start true, so the first task writes the gear and both brightness
        /// reports even if no setter has been called.
        /// </summary>
        private bool lastGearChanged = true;
        private bool lastScreenBrightnessChanged = true;
        private bool lastButtonsBrightnessChanged = true;

        /// <summary>
        /// This type and GetSimpleColor are not called anywhere in this class.
        /// </summary>
        class SimpleColor
        {
            public int ColorCode { get; set; }
            public int Brightness { get; set; }
        }
        private SimpleColor GetSimpleColor(Color color)
        {
            if (color.G > 0 && color.R > 0)
            {
                return new SimpleColor { ColorCode = 2, Brightness = color.R };
            }
            else if (color.G > 0)
            {
                return new SimpleColor { ColorCode = 3, Brightness = color.G };
            }
            else if (color.R > 0)
            {
                return new SimpleColor { ColorCode = 1, Brightness = color.R };
            }
            else if (color.B > 0)
            {
                return new SimpleColor { ColorCode = 1, Brightness = color.B };
            }
            else
            {
                return new SimpleColor { ColorCode = 0, Brightness = 0 };
            }
        }

        #region Static Methods
        /// <summary>
        /// When the open fails, mapper is left null and IsConnected is set false. On success, only
        /// the stream and mapper are set here.
        /// </summary>
        private RacingFuelAcademyButtonBoxDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }

            this.mapper = mapper;
        }

        /// <summary>
        /// Takes the first HID device with vendor 0x0483 and the given product id, and returns null
        /// when none is found. A device that fails to open is still returned, with IsConnected
        /// false.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid = 0xA40E)
        {
            var lsbuttonBoxDevice = DeviceList.Local.GetHidDevices(vendorID: 0x0483, productID: pid).FirstOrDefault();

            if ((lsbuttonBoxDevice != null))
            {
                return new RacingFuelAcademyButtonBoxDriver(lsbuttonBoxDevice, mapper) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(lsbuttonBoxDevice) };
            }

            return null;
        }
        #endregion



        public void Dispose()
        {
            // Waits up to 2 s for a running write before the closing report is sent.
            refreshTask?.Wait(2000);

            // Cleared first, so any SendLeds call made during or after disposal starts no task.
            IsConnected = false;

            // A 0x06 report is sent before closing. Failures are ignored because the device may
            // already be gone.
            try
            {
                hidStream?.Write(new byte[] { 0x00, 0x06, 0x00 });
            }
            catch { }

            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        public void Clear()
        {
            // The waits before and after keep the blank frame from being dropped by the
            // single-task guard.
            refreshTask?.Wait(2000);
            // forceRefresh makes the empty state go out even if the last recorded state was
            // already empty.
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }

        /// <summary>
        /// The last value passed to SetGear. It is null until the first call, and gearToByte sends
        /// null as 0.
        /// </summary>
        private string lastGear;
        /// <summary>
        /// Sets the flag only on a different value. The flag stays set until a task writes the
        /// report, so several calls before the next SendLeds produce one gear report carrying the
        /// latest value.
        /// </summary>
        public void SetGear(string gear)
        {
            if (lastGear != gear)
            {
                lastGearChanged = true;
            }

            lastGear = gear;
        }

        /// <summary>
        /// Compares against the last requested value, not the last one sent. Setting 50 and then
        /// 100 before a task runs still leaves the flag set and sends 100.
        /// </summary>
        public void SetScreenBrightness(int screenBrightness)
        {
            if (screenBrightness != lastScreenBrightness)
            {
                lastScreenBrightnessChanged = true;
            }
            lastScreenBrightness = screenBrightness;
        }
        public void SetButtonsBrightness(int buttonsBrightness)
        {
            if (lastButtonsBrightness != buttonsBrightness)
            {
                lastButtonsBrightnessChanged = true;
            }
            lastButtonsBrightness = buttonsBrightness;
        }
    }
}
