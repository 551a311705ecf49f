/*
 * Drives a serial LED device. GetDevice opens the matching port at 115200 baud, and the
 * constructor drains pending input and marks the driver connected. SendLeds builds one buffer per
 * changed state and writes it in a single call. CheckOpen runs first, so a closed port ends the
 * connection before anything is built.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SimHub.Logging;
using System;
using System.IO.Ports;
using System.Drawing;
using TaltaZa.Serial;

namespace LanleLio
{
    /// <summary>
    /// Serial driver for QuaroNex LED devices. Each write sends a whole frame: a fixed 12-byte header,
    /// then RGB for each LED, then a 3-byte trailer.
    /// </summary>
    public class QuaroNex2 : DriverBase, ILedButtonsDriver
    {
        private SHSerialPort device;
        private readonly IPhysicalMapper mapper;

        /// <summary>
        /// A closed port is disposed and the driver marked disconnected; SendLeds then returns
        /// false.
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
            return mapper;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (!CheckOpen())
                {
                    return false;
                }
                if (this.stateComparer.HasChanged(state) || forceRefresh)
                {
                    // Frame length is 12 + 3n + 3. With 10 LEDs that is 45 bytes; a null count
                    // gives a 15-byte frame holding only the header and trailer.
                    int totalLEDs = this.mapper.GetPhysicalLedCount() ?? 0;
                    byte[] data = new byte[12 + (3 * totalLEDs) + 3];
                    data[0] = 255;
                    data[1] = 255;
                    data[2] = 255;
                    data[3] = 255;
                    data[4] = 255;
                    data[5] = 255;
                    data[6] = 115;
                    data[7] = 108;
                    data[8] = 101;
                    data[9] = 100;
                    data[10] = 115;
                    data[11] = 50;

                    int offset = 12;
                    for (int i = 0; i < totalLEDs; i++)
                    {
                        Color c = this.mapper.GetColor(i, state);
                        // LED i takes bytes 12+3i to 14+3i, so LED 0 uses bytes 12–14 and LED 1
                        // uses bytes 15–17.
                        data[offset + i * 3] = c.R;
                        data[offset + i * 3 + 1] = c.G;
                        data[offset + i * 3 + 2] = c.B;
                    }
                    data[data.Length - 3] = 115;
                    data[data.Length - 2] = 115;
                    data[data.Length - 1] = 115;
                    device.Write(data, 0, data.Length);
                    // The state is recorded only after the write returns. A failed write jumps to
                    // the catch and leaves the previous state in place.
                    this.stateComparer.SetLastState(state);
                    return true;
                }
            }
            catch (Exception x)
            {
                SimHub.Logging.Current.Error(x.ToString());
                IsConnected = false;
                return false;
            }
            // Unlike the failure paths, an unchanged state also returns true.
            return true;
        }

        private QuaroNex2(SHSerialPort device, IPhysicalMapper mapper)
        {
            this.device = device;
            this.mapper = mapper;
            // Discards anything already buffered on the port before first use.
            device.ReadExisting();

            IsConnected = true;
        }

        public static QuaroNex2 GetDevice(IPhysicalMapper mapper, params SerialPortRequest[] requests)
        {
            var port = SerialPortDescriptionHelper.GetSerialPort(requests);
            SHSerialPort p = null;

            if (port != null)
            {
                try
                {
                    // On any failure while opening, the error is logged, the port disposed and
                    // null returned.
                    p = new SHSerialPort(port.PortName, 115200);
                    p.SetUsage("QuaroNexRGB");
                    p.RtsEnable = true;
                    p.DtrEnable = true;
                    p.Open();
                    p.WriteTimeout = 2000;
                    p.ReadTimeout = 5000;

                    return new QuaroNex2(p, mapper);
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Error(ex.ToString());

                    p?.Dispose();
                }
            }

            return null;
        }

        public void Dispose()
        {
            device.Close();
        }

        public void Clear()
        {
            SendLeds(LedDeviceState.CreateEmpty(), true);
        }
    }
}
