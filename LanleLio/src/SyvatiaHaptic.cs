/*
 * Drives a three-motor haptic HID device and reads three axis values from a second interface of
 * the same device. GetDevice first registers the serial numbers of all interfaces with 64-byte
 * output reports under three product IDs. It then opens the first one matching the requested
 * serial and pairs it with a sibling interface that has the same serial and a shorter input
 * report. Motors sends one text command for each motor whose state changed, or for every motor
 * when forced. A thread started by the constructor reads the sibling interface into AxisStates
 * until the device is marked disconnected.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using HidSharp;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TaltaZa.Extensions;

namespace LanleLio
{
    public class SyvatiaHaptic : DriverBase, IDisposable, IUSBDriver
    {
        private bool exit;
        /// <summary>
        /// Starts as a default MotorStates, so the first unforced Motors call sends commands only
        /// for motors that differ from the default.
        /// </summary>
        private MotorStates oldstate = new MotorStates();
        private HidStream stream;
        private HidStream controllerStream;
        /// <summary>
        /// Written by the poll thread and read by callers; a raw reading of 4095 is stored as 1.0.
        /// </summary>
        public double[] AxisStates { get; } = new double[3];

        /// <summary>
        /// The controller stream may be null, in which case the poll loop never runs and AxisStates
        /// stays at zero.
        /// </summary>
        private SyvatiaHaptic(HidDevice device, HidDevice controllerDevice)
        {
            stream = device.Open();
            controllerStream = controllerDevice?.Open();
            IsConnected = true;

            PollThread = new Thread(PollData);
            PollThread.Start();
        }

        #region Public Methods

        public Thread PollThread { get; }
        /// <summary>
        /// Product IDs are tried in a fixed order, the first matching interface wins, and null is
        /// returned when none matches.
        /// </summary>
        public static SyvatiaHaptic GetDevice(int pid = 0x0200, string serialNumber = null)
        {
            AddSerialNumbers();

            #region CPP.LITE
            var hidDeviceList = DeviceList.Local.GetHidDevices(vendorID: 0x3514, productID: 0x05).ToList();
            foreach (var device in hidDeviceList)
            {
                if ((device.GetMaxOutputReportLength() == 64) && SerialNumbersStore.IsMatchingSerialNumber(serialNumber, device, "CPP.LITE"))
                {
                    // Picked from the same product-ID list by equal serial number and an input
                    // report shorter than 64 bytes; it is null when no interface matches.
                    var controllDevice = hidDeviceList.FirstOrDefault(i => SerialNumbersStore.GetSerialNumberSafe(i) == SerialNumbersStore.GetSerialNumberSafe(device) && i.GetMaxInputReportLength() < 64);

                    return new SyvatiaHaptic(device, controllDevice);
                }
            }
            #endregion

            #region CPP EVO
            hidDeviceList = DeviceList.Local.GetHidDevices(vendorID: 0x3514, productID: 0x0B).ToList();
            foreach (var device in hidDeviceList)
            {
                if ((device.GetMaxOutputReportLength() == 64) && SerialNumbersStore.IsMatchingSerialNumber(serialNumber, device, "CPP EVO"))
                {
                    var controllDevice = hidDeviceList.FirstOrDefault(i => SerialNumbersStore.GetSerialNumberSafe(i) == SerialNumbersStore.GetSerialNumberSafe(device) && i.GetMaxInputReportLength() < 64);

                    return new SyvatiaHaptic(device, controllDevice);
                }
            }
            #endregion

            #region CPP Apex
            hidDeviceList = DeviceList.Local.GetHidDevices(vendorID: 0x3514, productID: 0x0C).ToList();
            foreach (var device in hidDeviceList)
            {
                if ((device.GetMaxOutputReportLength() == 64) && SerialNumbersStore.IsMatchingSerialNumber(serialNumber, device, "CPP Apex"))
                {
                    var controllDevice = hidDeviceList.FirstOrDefault(i => SerialNumbersStore.GetSerialNumberSafe(i) == SerialNumbersStore.GetSerialNumberSafe(device) && i.GetMaxInputReportLength() < 64);
                    return new SyvatiaHaptic(device, controllDevice);
                }
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Registers every interface with 64-byte output reports under its model label, so the
        /// serial checks in GetDevice can resolve them.
        /// </summary>
        private static void AddSerialNumbers()
        {
            var devices = DeviceList.Local.GetHidDevices(vendorID: 0x3514, productID: 0x05).ToList();

            foreach (var device in devices)
            {
                if (device.GetMaxOutputReportLength() == 64)
                {
                    SerialNumbersStore.AddSerialNumber(device, "CPP.LITE");
                }
            }

            devices = DeviceList.Local.GetHidDevices(vendorID: 0x3514, productID: 0x0B).ToList();

            foreach (var device in devices)
            {
                if (device.GetMaxOutputReportLength() == 64)
                {
                    SerialNumbersStore.AddSerialNumber(device, "CPP EVO");
                }
            }

            devices = DeviceList.Local.GetHidDevices(vendorID: 0x3514, productID: 0x0C).ToList();

            foreach (var device in devices)
            {
                if (device.GetMaxOutputReportLength() == 64)
                {
                    SerialNumbersStore.AddSerialNumber(device, "CPP Apex");
                }
            }
        }

        public void Clear()
        {
            // Forces a write of default states to all motors, changed or not.
            this.Motors(new MotorStates(), true);
        }

        public void Dispose()
        {
            exit = true;
            // The forced default state is sent before the stream is disposed; clearing IsConnected
            // afterwards ends the poll loop on its next check.
            Motors(new MotorStates(), true);
            stream?.Dispose();
            IsConnected = false;
        }

        public bool Motors(MotorStates states, bool force)
        {
            try
            {
                var isDirty = false;
                var motorCount = GetMotorsCount();
                for (int i = 0; i < motorCount; i++)
                {
                    // isDirty ends up true if at least one motor command was sent; both the new
                    // and the previous States need at least three entries.
                    isDirty |= SetMotor(stream, i, states.States[i], oldstate.States[i], force);
                }
                oldstate = states;
                return isDirty;
            }
            catch (Exception e)
            {
                // Any failure is logged and marks the device disconnected, which also stops the
                // poll loop.
                Current.Error(e);
                IsConnected = false;
                return false;
            }
        }
        #endregion

        #region Private Methods
        private int GetMotorsCount()
        {
            return 3;
        }

        /// <summary>
        /// Reads a little-endian 16-bit value after the leading report byte: axis 1 uses bytes 3
        /// and 4, so 0xFF then 0x07 gives 2047 / 4095, about 0.5.
        /// </summary>
        private static double ReadAxis(byte[] report, int axis)
        {
            var offset = axis * 2 + 1;
            return (report[offset] + (report[offset + 1] << 8)) / 4095.0f;
        }

        private static bool SetMotor(DeviceStream s, int motorrid, MotorState state, MotorState oldState, bool force)
        {
            if (force || !(oldState.Equals(state)))
            {
                // The text is "$ctrPWM", the 1-based motor number, a NUL, then one character whose
                // code is the gain percent: gain 0.42 gives code 42, and gain 1.5 clamps to 1.0
                // and gives 100.
                SendCommand(s, $"$ctrPWM{motorrid + 1}\0{(char)(byte)(int)(state.Gain.Clamp(0, 1.0) * 100)}");
                return true;
            }
            return false;
        }

        private static void SendCommand(DeviceStream s, string command)
        {
            var i = 0;
            // The buffer is 0x02, then the command from index 1, then zeros; each char is cut to
            // its low byte, and a command longer than 62 characters makes CopyTo throw.
            var data = new byte[63];
            data[i] = 0x02;
            command.Select(c => (byte)c).ToArray().CopyTo(data, 1);
            s.Write(data, 0, data.Length);
        }

        private void PollData()
        {
            var motorCount = GetMotorsCount();

            try
            {
                var report = new byte[21];

                while (IsConnected && controllerStream != null)
                {
                    try
                    {
                        report = controllerStream.Read();
                    }
                    catch (TimeoutException)
                    {
                        continue;
                    }

                    // Only reports whose first byte is 0x01 carry axis data; the rest are read and
                    // dropped.
                    if (report[0] == 0x01)
                    {
                        for (int i = 0; i < motorCount; i++)
                        {
                            // Axes are stored in reverse, so report axis 0 goes to AxisStates[2]
                            // and axis 2 goes to AxisStates[0].
                            AxisStates[2 - i] = ReadAxis(report, i);

                        }
                    }
                }
                // Reached only after IsConnected turns false. A read timeout is retried; any other
                // exception is logged, disposes the stream and marks the device disconnected.
                controllerStream?.Dispose();
            }
            catch (Exception e)
            {
                Current.Error(e);
                controllerStream?.Dispose();
                IsConnected = false;
            }
        }
        #endregion

    }


}
