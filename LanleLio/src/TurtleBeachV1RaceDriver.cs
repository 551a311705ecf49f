/*
 * Wraps a HID device found by vendor and product id, writing raw display buffers to a stream that
 * stays open. A forced empty update only checks that the device can still be opened.
 */
using System;
using System.Linq;
using LanleLio.Base;
using LanleLio.Interfaces;
using HidSharp;

namespace LanleLio
{
    public class TurtleBeachV1RaceDriver : DriverBase, IDisposable, IUSBDriver, IDriver
    {
        private Device device;
        private DeviceStream hidStream;
        public TurtleBeachV1RaceDriver(HidSharp.Device device)
        {
            this.device = device;
            // The stream is opened once here and reused by every Display write.
            hidStream = this.device.Open();
        }

        /// <summary>
        /// Get device usign the default vid and pid passed
        /// </summary>
        /// <returns></returns>
        public static TurtleBeachV1RaceDriver GetDevice(int pid = 0x706F)
        {
            // Takes the first device with this vendor id and pid, or returns null when none is
            // attached.
            HidDevice device =
                DeviceList.Local.GetHidDevices(0x10F5, pid)
                    .FirstOrDefault();

            if (device != null)
            {return new TurtleBeachV1RaceDriver(device);
            }

            return null;
        }

        public void Clear()
        {
            
        }

        public void Dispose()
        {
            
        }


        /// <summary>
        /// Writes non-null data as-is. Null data with force probes the device by opening and
        /// disposing a new stream, and null data without force returns false. Any exception clears
        /// IsConnected and is rethrown.
        /// </summary>
        public bool Display(byte[] data, bool force)
        {
            try
            {
                if (data != null)
                {
                    hidStream.Write(data, 0, data.Length);
                    return true;
                }

                if (force)
                {
                    {
                        DeviceStream stream = null;
                        try
                        {
                            if (!device.TryOpen(out stream))
                            {
                                throw new System.Exception("TurtleBeachV1RaceDriver : Device lost");
                            }

                            return true;

                        }
                        finally
                        {
                            stream?.Dispose();
                        }
                    }
                    
                }
                return false;
            }
            catch (System.Exception)
            {
                IsConnected = false;
                throw;
            }
        }
    }
}
