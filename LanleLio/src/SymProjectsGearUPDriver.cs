/*
 * Drives a HID device that shows a gear and eight LEDs by writing 65-byte output reports from a
 * background task. SetGear, SetGearBrightness and SetGearColor only store values and raise change
 * flags. SendLeds combines those flags with a comparison against the last LED state and starts at
 * most one write task at a time. The task writes the gear report first when a flag is set, then
 * the LED report when the LED state changed or a refresh was forced. A write failure logs the
 * error and clears IsConnected, and SendLeds then starts no task while it stays false.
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
    public class SymProjectsGearUPDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        private readonly IPhysicalMapper mapper;
        private HidStream hidStream;

        /// <summary>
        /// The task sets this back to null in its own finally block, so null means no write is in
        /// flight and SendLeds may start a new one.
        /// </summary>
        private Task refreshTask;

        public IPhysicalMapper GetPhysicalMapper()
        {
            return mapper;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                // Read before the change check, so a pending gear or brightness update alone is
                // enough to start a write even when the LED state is unchanged.
                var forceGearRefresh = lastGearChanged || lastGearBrightnessChanged;

                var stateChanged = stateComparer.HasChanged(state);
                if (stateChanged || forceRefresh || forceGearRefresh)
                {
                    // While a write is still pending the call falls through and returns false
                    // without recording the state, so the same state counts as changed on the next
                    // call.
                    if (refreshTask == null || (refreshTask?.Status == TaskStatus.RanToCompletion || refreshTask?.Status == TaskStatus.Faulted))
                    {
                        if (IsConnected)
                        {
                            refreshTask = Task.Run(() =>
                            {
                                try
                                {
                                    // The flags are cleared only after the write succeeds, so a
                                    // failed write leaves them set for the next attempt.
                                    if (lastGearChanged || lastGearBrightnessChanged)
                                    {
                                        // Gear report: zero, 0x01, the gear code, then the colour
                                        // in G, R, B order scaled by brightness percent; for
                                        // example G = 200 at brightness 50 gives 200 * 50 / 100 =
                                        // 100.
                                        byte[] lastGearReport = new byte[65];
                                        lastGearReport[0] = 0x00;
                                        lastGearReport[1] = 0x01;
                                        lastGearReport[2] = gearToByte(lastGear);                //gear value  1,2,3,4...,N = 10, R = 11
                                        lastGearReport[3] = (byte)(GearColor.G * lastGearBrightness / 100d);            //Green
                                        lastGearReport[4] = (byte)(GearColor.R * lastGearBrightness / 100d);            //Red
                                        lastGearReport[5] = (byte)(GearColor.B * lastGearBrightness / 100d);            //Blue
                                        hidStream.Write(lastGearReport);

                                        lastGearChanged = false;
                                        lastGearBrightnessChanged = false;
                                    }

                                    if (stateChanged || forceRefresh)
                                    {
                                        // LED report: zero, 0x04, then three bytes per LED in G,
                                        // R, B order, so eight LEDs fill bytes 2 to 25 and the
                                        // rest of the 65 bytes stay as they are.
                                        var ledCount = 8;
                                        var i = 0;

                                        reportBuffer[i++] = 0;
                                        reportBuffer[i++] = 0x04;
                                        for (var index = 0; index < ledCount; index++)
                                        {
                                            var color = mapper.GetColor(index, state, false);

                                            reportBuffer[i++] = color.G;
                                            reportBuffer[i++] = color.R;
                                            reportBuffer[i++] = color.B;
                                        }

                                        hidStream.Write(reportBuffer);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Current.Error("Device connection lost (SymProjectsGearUPDriver)");
                                    Current.Error(e.ToString());

                                    IsConnected = false;
                                }
                                finally
                                {
                                    // Runs after success and failure alike, so a faulted write
                                    // does not block later writes.
                                    refreshTask = null;
                                }

                            });
                        }
                        // Recorded whenever a refresh was due and no task was pending, even while
                        // disconnected, so HasChanged compares against this state next time.
                        stateComparer.SetLastState(state);
                        return true;

                    }
                }
            }
            catch (Exception)
            {
                // Only covers scheduling; exceptions inside the task are handled by its own catch.
                IsConnected = false;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Maps gear text to the byte in the gear report: "R" and "N" get fixed codes, a single
        /// digit 1 to 9 its own value ("3" gives ('3' - '1') + 1 = 3), and null, blank, "0", "10"
        /// or any other text gives 0.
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
                return (byte)((lastGear[0] - '1') + 1);
            } else
            {
                return 0x00;
            }
        }

        /// <summary>
        /// Reused for every LED report; only its first 26 bytes are rewritten, so the bytes after
        /// them keep their zero value.
        /// </summary>
        private byte[] reportBuffer = new byte[65];
        private double lastGearBrightness = 100.0;
        /// <summary>
        /// Both flags start true so the first SendLeds call also sends the gear report.
        /// </summary>
        private bool lastGearChanged = true;
        private bool lastGearBrightnessChanged = true;

        #region Static Methods
        /// <summary>
        /// When TryOpen fails the constructor returns early, leaving hidStream and mapper unset and
        /// IsConnected false.
        /// </summary>
        private SymProjectsGearUPDriver(HidDevice device, IPhysicalMapper mapper)
        {
            if (!device.TryOpen(out this.hidStream))
            {
                IsConnected = false;
                return;
            }

            this.mapper = mapper;
        }

        /// <summary>
        /// Uses the first HID device with the given vendor and product IDs, or returns null when
        /// none is attached.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid = 0xDECA)
        {
            var gearUpMainDevice = DeviceList.Local.GetHidDevices(vendorID: 0x04D8, productID: pid).FirstOrDefault();

            if ((gearUpMainDevice != null))
            {
                return new SymProjectsGearUPDriver(gearUpMainDevice, mapper) { SerialNumber = SerialNumbersStore.GetSerialNumberSafe(gearUpMainDevice) };
            }

            return null;
        }
        #endregion



        public void Dispose()
        {
            // Waits up to two seconds for a write in flight before closing the stream under it.
            refreshTask?.Wait(2000);

            IsConnected = false;
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        public void Clear()
        {
            // The first wait lets a running write finish so SendLeds can start a new task; the
            // second keeps Clear from returning before the forced empty state is written.
            refreshTask?.Wait(2000);
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(2000);
        }

        private string lastGear;
        /// <summary>
        /// The flag is raised only when the text differs, so repeating the same gear causes no gear
        /// write.
        /// </summary>
        public void SetGear(string gear)
        {
            if (lastGear != gear)
            {
                lastGearChanged = true;
            }

            lastGear = gear;
        }

        public void SetGearBrightness(double GearBrightness)
        {
            if (GearBrightness != lastGearBrightness)
            {
                lastGearBrightnessChanged = true;
            }
            lastGearBrightness = GearBrightness;
        }
        /// <summary>
        /// Colours are not compared; every call raises the brightness flag so the next SendLeds
        /// resends the gear report with the new colour.
        /// </summary>
        public void SetGearColor(Color color)
        {
            GearColor = color;
            lastGearBrightnessChanged = true;
        }

        public Color GearColor { get; private set; }
    }
}
