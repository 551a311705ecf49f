/*
 * Drives a 16-LED HID wheel by packing each mapped colour into one byte and writing a 17-byte
 * report from a background task. SendLeds starts a task only when the LED state changed or a
 * refresh is forced and no earlier task is running. The task asks the mapper for each LED in
 * reverse order, reduces each colour to a code and a brightness with GetSimpleColor, and writes
 * the buffer. A failed write logs the error and clears IsConnected. GetDevice opens the first
 * matching device, Clear sends a blank frame between two waits, and Dispose waits for the task and
 * closes the stream.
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
    /// 16-LED wheel where each LED takes one byte: a 4-bit brightness in the high nibble and a
    /// colour code in the low bits.
    /// </summary>
    public class RacingFuelAcademyGTWheelDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        /// <summary>
        /// Stays null when the open fails, but IsConnected is then false, so the task that uses it
        /// is never started.
        /// </summary>
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;

        /// <summary>
        /// The single write in flight. It is reset to null in the task's finally block, and
        /// SendLeds will not start another while it runs.
        /// </summary>
        private Task refreshTask;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        /// <summary>
        /// Returns true whenever the guard passes, even if the device is disconnected and nothing
        /// is written. Returns false when nothing changed, a task is still running, or the calling
        /// thread throws.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
                    if (refreshTask == null || (refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted))
                    {
                        if (IsConnected)
                        {
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // LEDs are sent in reverse order: the first byte after the
                                    // report id carries mapped LED 15.
                                    var ledCount = 16;
                                    var i = 0;

                                    reportBuffer[i++] = 0;
                                    for (var index = 0; index < ledCount; index++)
                                    {
                                        // For example, index 0 asks the mapper for LED 15 and
                                        // index 15 for LED 0.
                                        var color = mapper.GetColor(ledCount - 1 - index, state, false);
                                        var simpleColor = GetSimpleColor(color);
                                        // Brightness 0..255 is scaled to 0..15 and shifted into
                                        // the high nibble. For example, 255 gives 15, which
                                        // becomes 0xF0.
                                        int data = (byte)(((simpleColor.Brightness / 255.0) * 15) ) << 4;

                                        //Set color
                                        data |= 0b1000;
                                        // Bit 3 is always set and the code, 0 to 3, fills bits 0
                                        // and 1. For example, pure red at 255 gives 0xF0 | 0x08 |
                                        // 1 = 0xF9.
                                        data |= simpleColor.ColorCode;

                                        reportBuffer[i++] = (byte)data;
                                    }

                                    
                                        

                                    // All 17 bytes are written each time. Byte 0 and every LED
                                    // byte are rewritten, so nothing carries over from the
                                    // previous frame.
                                    hidStream.Write(reportBuffer);
                                }
                                catch (Exception e)
                                {
                                    Current.Error("Device connection lost (RacingFuelAcademyGTWheelDriver)");
                                    Current.Error(e.ToString());

                                    // After this, SendLeds starts no task while IsConnected stays
                                    // false.
                                    IsConnected = false;
                                }
                                finally
                                {
                                    refreshTask = null;
                                }

                            });
                        }
                        // Stored even when no task started, so the same state is not seen as
                        // changed on the next call.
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
        /// One report id byte plus 16 LED bytes.
        /// </summary>
        private byte[] reportBuffer = new byte[17];

        /// <summary>
        /// The result of GetSimpleColor: a colour code from 0 to 3 and a brightness from 0 to 255
        /// taken from one channel.
        /// </summary>
        class SimpleColor
        {
            public int ColorCode { get; set; }
            public int Brightness { get; set; }
        }
        /// <summary>
        /// Only a few colour codes are available: red+green gives 2, green alone 3, and red or blue
        /// alone 1. Mixes use red as the brightness, and blue is only used when red and green are
        /// both zero.
        /// </summary>
        private SimpleColor GetSimpleColor(Color color)
        {
            // For example, orange (255, 128, 0) takes this branch and keeps only red: code 2,
            // brightness 255.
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
                // Black gives code 0 and brightness 0, so the LED byte becomes 0x08.
                return new SimpleColor { ColorCode = 0, Brightness = 0 };
            }
        }

        #region Static Methods
        /// <summary>
        /// When the open fails, mapper is left null and IsConnected is set false; the instance is
        /// still created.
        /// </summary>
        private RacingFuelAcademyGTWheelDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }

            this.mapper = mapper;
        }

        /// <summary>
        /// Returns the first HID device with vendor 0x0483 and the given product id, or null if
        /// there is none.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid = 0xA35E)
        {
            var gearUpMainDevice = DeviceList.Local.GetHidDevices(vendorID: 0x0483, productID: pid).FirstOrDefault();

            if ((gearUpMainDevice != null))
            {
                return new RacingFuelAcademyGTWheelDriver(gearUpMainDevice, mapper) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(gearUpMainDevice) };
            }

            return null;
        }
        #endregion



        public void Dispose()
        {
            refreshTask?.Wait(2000);

            IsConnected = false;
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        /// <summary>
        /// The first wait lets a running write finish, so the forced blank frame passes the
        /// single-task guard. The second wait lets that frame finish.
        /// </summary>
        public void Clear()
        {
            refreshTask?.Wait(2000);
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }
    }
}
