/*
 * Drives LEDs over a serial port at 115200 baud. GetDevice finds and opens the port, and the
 * constructor discards any waiting input and marks the driver connected. SendLeds writes each
 * changed frame as one packet, synchronously. The packet is a fixed twelve-byte header, three RGB
 * bytes per LED in mapper order, and a three-byte trailer. CheckOpen runs before every send and
 * disposes the port once it reports closed.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using SimHub;
using System;
using System.Drawing;
using System.IO.Ports;
using TaltaZa.Serial;


namespace LanleLio
{
    public class QuaroNex2 : DriverBase, IDisposable, ILedButtonsDriver
    {
        private SHSerialPort device;
        private readonly IPhysicalMapper mapper;
        private QuaroNex2(SHSerialPort device, IPhysicalMapper mapper)
        {
            this.device = device;
            this.mapper = mapper;
            // Throws away bytes already buffered on the port before the first frame is sent.
            this.device.ReadExisting();
            IsConnected = true;
        }
        /// <summary>
        /// Returns null when no port matches the requests or opening fails. On failure, the partly
        /// configured port is disposed after the error is logged.
        /// </summary>
        public static QuaroNex2 GetDevice(IPhysicalMapper mapper, params SerialPortRequest[] requests)
        {
            var port = SerialPortDescriptionHelper.GetSerialPort(requests);
            SHSerialPort device = null;
            if (port != null)
            {
                try
                {
                    device = new SHSerialPort(port.PortName, 115200);
                    device.SetUsage("QuaroNexRGB");
                    device.RtsEnable = true;
                    device.DtrEnable = true;
                    device.Open();
                    device.WriteTimeout = 2000;
                    device.ReadTimeout = 5000;
                    return new QuaroNex2(device, mapper);
                }
                catch (Exception ex)
                {
                    Logging.Current.Error(ex.ToString());
                    device?.Dispose();
                }
            }

            return null;
        }

        public void Dispose()
        {
            this.device.Close();
        }

        public void Clear()
        {
            SendLeds(LedDeviceState.CreateEmpty(), true);
        }

        /// <summary>
        /// When the port is found closed, it is disposed and IsConnected is cleared, and false is
        /// returned so SendLeds writes nothing.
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
            return this.mapper;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (!CheckOpen())
                    return false;
                if ((this.stateComparer.HasChanged(state)) || forceRefresh)
                {
                    // When the mapper gives no LED count, the packet is just header and trailer,
                    // 15 bytes. For example, 10 LEDs give 12 + 30 + 3 = 45 bytes, with colours at
                    // bytes 12-41 and the trailer at 42-44.
                    int ledCount = this.mapper.GetPhysicalLedCount() ?? 0;
                    byte[] packet = new byte[12 + ledCount * 3 + 3]; // 12 header bytes + 3 bytes per LED + 3 trailer bytes
                    packet[0] = 0xFF;
                    packet[1] = 0xFF;
                    packet[2] = 0xFF;
                    packet[3] = 0xFF;
                    packet[4] = 0xFF;
                    packet[5] = 0xFF;
                    packet[6] = 115;
                    packet[7] = 108;
                    packet[8] = 101;
                    packet[9] = 100;
                    packet[10] = 115;
                    packet[11] = 50;
                    int offset = 12;
                    for (int i = 0; i < ledCount; i++)
                    {
                        // Called without the third argument that the HID drivers pass.
                        Color color = this.mapper.GetColor(i, state);
                        packet[offset + i * 3] = color.R;       // R
                        packet[offset + i * 3 + 1] = color.G;   // G
                        packet[offset + i * 3 + 2] = color.B;
                    }
                    packet[packet.Length - 3] = 115;
                    packet[packet.Length - 2] = 115;
                    packet[packet.Length - 1] = 115;
                    this.device.Write(packet, 0, packet.Length);
                    this.stateComparer.SetLastState(state);
                    return true;
                }

            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
                IsConnected = false;
                return false;
            }
            // Reached when the state is unchanged and not forced. This path returns true, so only
            // a closed port or an exception gives false.
            return true;
        }
    }
}
