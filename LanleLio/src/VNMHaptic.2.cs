/*
 * Drives three vibration motors on a HID device. Each Motors call writes one 8-byte report holding
 * a gain and a frequency per motor. Clear and Dispose both send a new MotorStates, and Dispose
 * sets exit first and disposes the stream afterwards.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using HidSharp;
using SimHub;
using System;
using System.Linq;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace LanleLio
{
    public class VNMHaptic : DriverBase, IUSBDriver
    {
        bool exit = false;
        DeviceStream stream;
        private MotorStates oldstate = new MotorStates();

        private VNMHaptic(Device device)
        {
            this.stream = device.Open();
            IsConnected = true;
        }

        /// <summary>
        /// Returns a driver for the first device with vendor 1155 and product 42152, or null if
        /// there is none.
        /// </summary>
        public static VNMHaptic GetDevice()
        {
            foreach (HidDevice d in DeviceList.Local.GetHidDevices(1155, 42152).ToList())
            {
                return new VNMHaptic(d);
            }

            return null;
        }
        public void Clear()
        {
            Motors(new MotorStates(), true);
        }

        public void Dispose()
        {
            exit = true;

            Motors(new MotorStates(), true);
            stream?.Dispose();
        }

        /// <summary>
        /// Motors 0–2 fill bytes 2–7 as gain × 100, with gain clamped to 0–1, and frequency clamped
        /// to 1–255. For example, gain 0.5 and frequency 300 give 50 and 255.
        /// </summary>
        public bool Motors(MotorStates states, bool force)
        {
            try
            {
                var motorsCount = this.GetMotorsCount();

                int j = 0;
                byte[] buffer = new byte[8];
                buffer[j++] = 0x2a;
                buffer[j++] = 0x3;
                for (int i = 0; i < 3; i++)
                {
                    buffer[j++] = (byte)((states.States.ItemAtIndexOrDefault(i).Gain.Clamp(0, 1)) * 100);
                    buffer[j++] = (byte)(((double)states.States.ItemAtIndexOrDefault(i).Frequency).Clamp(1, 255));
                }
                stream.Write(buffer, 0, buffer.Length);

                return true;
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex);
                // A failed write is logged, marks the driver disconnected, and returns false.
                IsConnected = false;
            }

            return false;
        }

        private int GetMotorsCount()
        {
            return 3;
        }

        /// <summary>
        /// Puts 0x2 in byte 0 and the command's characters, each cut to a byte, from byte 1 of a
        /// 63-byte buffer; a command longer than 62 characters does not fit.
        /// </summary>
        private static void SendCommand(DeviceStream s, string command)
        {
            int j = 0;
            var buffer = new byte[64 - 1];
            buffer[j] = 0x2;

            command.Select(i => (byte)i).ToArray().CopyTo(buffer, 1);

            s.Write(buffer, 0, buffer.Length);
        }
    }
}
