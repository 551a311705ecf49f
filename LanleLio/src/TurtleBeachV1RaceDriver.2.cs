/*
 * Wraps one HID device with a stream opened at construction; Display writes raw buffers to it,
 * while Clear and Dispose do nothing.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using HidSharp;
using System;
using System.Linq;

namespace LanleLio
{
    public class TurtleBeachV1RaceDriver : DriverBase, IDisposable, IUSBDriver, IDriver
    {
        Device device;
        DeviceStream hidStream;

        public TurtleBeachV1RaceDriver(Device device)
        {
            this.device = device;
            hidStream = this.device.Open();
        }

        public void Clear()
        {

        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Returns a driver for the first HID device with vendor 0x10f5 and the given product id,
        /// or null.
        /// </summary>
        public static TurtleBeachV1RaceDriver GetDevice(int pid = 0x7077)
        {
            var device = DeviceList.Local.GetHidDevices(vendorID: 0x10f5, productID: pid).FirstOrDefault();
            if (device != null)
                return new TurtleBeachV1RaceDriver(device);

            return null;
        }

        /// <summary>
        /// Writes data as-is and returns true. With null data and force, it checks the device by
        /// opening and immediately closing a second stream, throwing if that fails; null without
        /// force returns false. Any exception marks the device disconnected and is rethrown.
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
                else if (force)
                {
                    DeviceStream stream;
                    if (device.TryOpen(out stream))
                    {
                        using (stream)
                            return true;
                    }

                    throw new Exception("TurtleBeachV1RaceDriver : Device lost");
                }

                return false;
            }
            catch (Exception)
            {
                this.IsConnected = false;

                throw;
            }
        }
    }
}
