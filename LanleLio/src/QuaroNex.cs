/*
 * Drives a panel over serial by writing one complete frame synchronously whenever the state
 * changes or a refresh is forced. GetDevice opens the port and wraps it. SendLeds checks that the
 * port is still open, builds a frame of a 12-byte header, three color bytes per LED and a
 * three-byte trailer, and writes it in a single call.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SimHub;
using System;
using System.IO.Ports;
using TaltaZa.Serial;

namespace LanleLio
{
    /// <summary>
    /// Driver for the QuaroNex panel. It sends one fixed-size frame per change and never reads back
    /// from the device.
    /// </summary>
    public class QuaroNex : DriverBase, IDisposable, ILedButtonsDriver
    {
        SHSerialPort device;

        NeutralLedsMapper neutralLedsMapper = new NeutralLedsMapper();

        /// <summary>
        /// A closed port is disposed and the driver marked disconnected, after which SendLeds
        /// returns false.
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

        public IPhysicalMapper GetPhysicalMapper()
        {
            return neutralLedsMapper;
        }

        /// <summary>
        /// The constructor always overwrites this initial value with the count passed to GetDevice.
        /// </summary>
        private int ledCount = 22;
        private QuaroNex(SHSerialPort device, int ledCount)
        {
            this.device = device;
            this.ledCount = ledCount;            
            device.ReadExisting();
            IsConnected = true;
        }

        /// <summary>
        /// Timeouts are applied after Open. Returns null if no port matches or opening fails. The
        /// LED count is taken as given, not asked from the device.
        /// </summary>
        public static ILedButtonsDriver GetDevice(int ledCount, params SerialPortRequest[] requests)
        {
            var device = SerialPortDescriptionHelper.GetSerialPort(requests);
            SHSerialPort spdriver = null;

            if (device != null)
            {
                try
                {
                    spdriver = new SHSerialPort(device.PortName, 115200);
                    spdriver.SetUsage("QuaroNex");
                    spdriver.Open();

                    spdriver.WriteTimeout = 2000;
                    spdriver.ReadTimeout = 5000;
                    return new QuaroNex(spdriver, ledCount);
                }
                catch (Exception e)
                {
                    Logging.Current.Error(e.ToString());
                    spdriver?.Dispose();
                }
            }
            return null;
        }

        public void Dispose()
        {
            device.Close();
        }

        /// <summary>
        /// Forced so the blank frame is written even if the last state sent was also empty.
        /// </summary>
        public void Clear()
        {
            SendLeds(LedDeviceState.CreateEmpty(), true);
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (!CheckOpen())
                {
                    return false;
                }
                if (stateComparer.HasChanged(state) | forceRefresh)
                {                    
                    // For example, 22 LEDs give 12 + 66 + 3 = 81 bytes.
                    var buffer = new byte[12 + ledCount * 3 + 3];                    
                    buffer[0] = 0xff;
                    buffer[1] = 0xff;
                    buffer[2] = 0xff;
                    buffer[3] = 0xff;
                    buffer[4] = 0xff;
                    buffer[5] = 0xff;
                    buffer[6] = (byte)'s';
                    buffer[7] = (byte)'l';
                    buffer[8] = (byte)'e';
                    buffer[9] = (byte)'d';
                    buffer[10] = (byte)'s';
                    buffer[11] = (byte)'2';

                    // Colors start right after the header; LED i occupies bytes 12 + 3i through 14
                    // + 3i.
                    var offset = 12;
                    for (int i = 0; i < ledCount; i ++)
                    {
                        var color = neutralLedsMapper.GetColor(i, state, false);
                        buffer[offset + i * 3] = color.R;
                        buffer[offset + i * 3 + 1] = color.G;
                        buffer[offset + i * 3 + 2] = color.B;
                    }
                    buffer[buffer.Length - 3] = (byte)'s';
                    buffer[buffer.Length - 2] = (byte)'s';
                    buffer[buffer.Length - 1] = (byte)'s';
                    device.Write(buffer, 0, buffer.Length);
                    stateComparer.SetLastState(state);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());
                IsConnected = false;
                return false;
            }

            // An unchanged state also returns true, since nothing needed writing.
            return true;
        }
    }
}
