/*
 * Drives a 24-LED device over a serial port. GetDevice finds the port by two numeric ids, opens it
 * at 115200 baud and wraps it in a driver. SendLeds sends one 6-byte frame per LED, three colour
 * bytes followed by a 3-byte one-hot mask of the LED index. It sends only when the base class's
 * state comparer reports a change or a refresh is forced. Clear sends an empty state, and Dispose
 * closes the port.
 */
using LanleLio.Interfaces;
using LanleLio.Mapper;

using System;
using System.IO.Ports;

namespace LanleLio
{
    public class AlnoNorDDU10 : Base.DriverBase, IDisposable, ILedButtonsDriver
    {
        private SHSerialPort device;
        private NeutralLedsMapper neutralLedsMapper = new NeutralLedsMapper();

        #region Public statements
        /// <summary>
        /// Writes the whole buffer, then reads and discards whatever the device has waiting, so
        /// replies never pile up in the input buffer.
        /// </summary>
        public void SendData(params byte[] data)
        {
            device.Write(data, 0, data.Length);
            device.ReadExisting();
        }
        #endregion

        #region Private statements  
        /// <summary>
        /// Instances come only from GetDevice, which passes in a port that is already open.
        /// </summary>
        private AlnoNorDDU10(SHSerialPort device)
        {
            this.device = device;
            IsConnected = true;
        }

        /// <summary>
        /// A closed port is disposed and the driver is marked disconnected, so SendLeds reports
        /// failure from then on.
        /// </summary>
        private bool CheckOpen()
        {
            if (!device.IsOpen)
            {
                device.Dispose();
                IsConnected = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when frames were sent. It returns false when the state is unchanged
        /// and not forced, when the port is closed, or when an exception was logged and the driver
        /// marked disconnected.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (!CheckOpen())
                {
                    return false;
                }
                if (stateComparer.HasChanged(state) || forceRefresh)
                {
                    byte[] values = new byte[6];
                    var index = 0;
                    var cc = System.Drawing.Color.Black.ToArgb();
                    for (int i = 0; i < 24; i++)
                    {
                        var color = neutralLedsMapper.GetColor(i, state);
                        // A channel value of 1 is sent as 2; every other value passes unchanged.
                        values[0] = (byte)(color.R == 1 ? 2 : color.R);
                        values[1] = (byte)(color.G == 1 ? 2 : color.G);
                        values[2] = (byte)(color.B == 1 ? 2 : color.B);

                        // The one-hot LED mask is sent big-endian in three bytes: for i = 10, t =
                        // 1024 = 0x000400, giving 0x00, 0x04, 0x00.
                        var t = 1 << i;
                        values[3] = (byte)((byte)(t >> 16) & 0xFF);
                        values[4] = (byte)((byte)(t >> 8) & 0xFF);
                        values[5] = (byte)((byte)(t >> 0) & 0xFF);

                        SendData(values);
                        index++;
                    }
                    // The state is recorded only after all 24 frames are written, so a send that
                    // throws part way leaves the previous state stored.
                    stateComparer.SetLastState(state);
                    return true;
                }
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error(e.ToString());
                IsConnected = false;
            }

            return false;
        }
        #endregion

        #region Interfaces statements
        public static ILedButtonsDriver GetDevice(int pid = 512)
        {
            // If no port matches the ids, the method returns null.
            var serialPort = TaltaZa.Serial.SerialPortDescriptionHelper.GetSerialPort(9025, 32823);
            if (serialPort != null)
            {
                SHSerialPort serialPortDriver = null;
                try
                {
                    serialPortDriver = new SHSerialPort(serialPort.PortName, 115200);
                    serialPortDriver.Open();
                    serialPortDriver.WriteTimeout = 2000;
                    serialPortDriver.ReadTimeout = 5000;

                    return new AlnoNorDDU10(serialPortDriver);
                }
                catch (Exception e)
                {
                    serialPortDriver.Dispose();
                    SimHub.Logging.Current.Error(e.ToString());
                }
            }

            return null;
        }

        public void Dispose()
        {
            device.Close();
        }

        /// <summary>
        /// Forces the empty state out to every LED, even if it matches the last state sent.
        /// </summary>
        public void Clear()
        {
            SendLeds(LedDeviceState.CreateEmpty(), true);
        }
        #endregion
    }
}
