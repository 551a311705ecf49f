/*
 * Drives a three-motor haptic HID device with vendor ID 0x0483 and product ID 42152, opening the
 * first one found. Each Motors call writes the gain and frequency of all three motors in one
 * 8-byte report. Clear and Dispose send a fresh MotorStates, and a failed write logs the error and
 * marks the driver disconnected.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using HidSharp;
using System.Linq;
using TaltaZa.Extensions;
using System;

namespace LanleLio
{
    public class VNMHaptic : DriverBase, IDisposable, IUSBDriver
    {
        bool exit = false;
        DeviceStream stream = null;
        MotorStates oldstate = new MotorStates();

        private VNMHaptic(Device device)
        {
            stream = device.Open();
            IsConnected = true;
        }

        public static VNMHaptic GetDevice()
        {
            var devices = DeviceList.Local.GetHidDevices(0x0483, 42152);

            foreach (var device in devices.ToList())
            {
                return new VNMHaptic(device);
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

        public bool Motors(MotorStates states, bool force)
        {
            try
            {
                var motorscount = GetMotorsCount();
                int j = 0;

                byte[] buffer = new byte[8];
                // Report layout: 0x2A, 0x03, then a gain byte and a frequency byte per motor.
                buffer[j++] = 0x2A;
                buffer[j++] = 0x03;
                for (int i = 0; i < 3; i++)
                {
                    // Gain is scaled to a percent: 0.5 becomes 50, and a gain clamped to 1 becomes
                    // 100.
                    buffer[j++] = (byte)(states.States.ItemAtIndexOrDefault(i).Gain.Clamp(0, 1) * 100);
                    // Frequency is clamped to 1-255 before the byte cast, so 0 is sent as 1.
                    buffer[j++] = (byte)(((double)states.States.ItemAtIndexOrDefault(i).Frequency).Clamp(1, 255));
                }


                stream.Write(buffer);
                return true;
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error(e);
                IsConnected = false;
                return false;
            }
        }

        private int GetMotorsCount()
        {
            return 3;
        }

        private static void SendCommand(DeviceStream s, string command)
        {
            int j = 0;
            byte[] buffer = new byte[63];
            buffer[j] = 0x02;
            // Each character is cut to its low byte and copied from index 1, so a command over 62
            // characters makes CopyTo throw.
            command.Select(i => (byte)i).ToArray().CopyTo(buffer, 1);
            s.Write(buffer);
        }
    }
}
