/*
 * Drives a HID LED device with a fixed 30-LED layout. SendLeds packs each LED as R, G, B and a
 * zero byte into a 120-byte buffer and skips the send when the bytes equal the last ones sent.
 * Otherwise it writes one 32-byte slice per packet id in the configured sequence. GetDevice
 * registers serial numbers and opens the first device that matches the requested serial number.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;

using HidSharp;
using HidSharp.Reports;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace LanleLio
{
    public class PSEDDXLedsDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        /// <summary>
        /// Always a neutral mapper; this driver takes no mapper from callers.
        /// </summary>
        private IPhysicalMapper physicalMapper = new NeutralLedsMapper();
        private HidSharp.HidStream device;
        /// <summary>
        /// Packet ids, one per 32-byte slice. The 120 bytes give four slices, the last holding only
        /// 24 bytes.
        /// </summary>
        private int[] Sequence;
        private byte[] oldData;

        private PSEDDXLedsDriver(HidStream device)
        {
            this.device = device;

            IsConnected = true;
        }

        public IPhysicalMapper GetPhysicalMapper()
        {
            return this.physicalMapper;
        }

        public static ILedButtonsDriver GetDevice(int pid, int[] sequence, string requestedSerialNumber)
        {
            var devices = DeviceList.Local.GetHidDevices(vendorID: 0x4D8, productID: pid, serialNumber: null).ToList();
            foreach (var dev in devices)
            {
                if (!string.IsNullOrEmpty(SerialNumbersStore.GetSerialNumberSafe(dev).Trim()))
                    SerialNumbersStore.AddSerialNumber(1240, pid, SerialNumbersStore.GetSerialNumberSafe(dev).Trim(), null);
            }

            foreach (var dev in devices)
            {
                if (dev != null)
                {
                    if (SerialNumbersStore.IsMatchingSerialNumber(requestedSerialNumber, dev))
                        return new PSEDDXLedsDriver(dev.Open())
                        {
                            Sequence = sequence,
                            SerialNumber = SerialNumbersStore.GetSerialNumberSafe(dev)
                        };
                }
            }

            return null;
        }

        private void SendControlSequence(HidStream device, byte packetId, byte[] data)
        {
            if (this.IsConnected)
            {

                try
                {
                    // 64-byte report: byte 0 stays zero, byte 1 holds the packet id, and data
                    // starts at byte 2, so at most 62 data bytes fit.
                    byte[] buffer = new byte[64];
                    buffer[1] = packetId;

                    Array.Copy(data, 0, buffer, 2, data.Length);

                    device.Write(buffer);

                }
                catch
                {
                    // Any write failure marks the driver disconnected, after which later sends
                    // write nothing.
                    this.IsConnected = false;
                }
            }
        }



        public virtual IEnumerable<int> GetSequence()
        {
            return this.Sequence;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {

            byte[] buffer = new byte[120];
            for (int i = 0; i < buffer.Length / 4; i++)
            {
                var color = this.physicalMapper.GetColor(i, state);

                buffer[i * 4] = color.R;
                buffer[i * 4 + 1] = color.G;
                buffer[i * 4 + 2] = color.B;
                buffer[i * 4 + 3] = 0x00;
            }


            if (!forceRefresh)
            {
                if (this.oldData != null)
                    if (this.ByteArrayCompare(this.oldData, buffer))
                        return false;
            }
            // Recorded even when nothing can be written, so the same state is not sent again
            // unless forced.
            oldData = buffer;

            var n = 0;
            foreach (var packetId in this.GetSequence())
            {

                // Sends slice n of the buffer. If the sequence has more than four ids, the extra
                // slices are empty and a zero-filled report goes out.
                this.SendControlSequence(device, (byte)packetId, buffer.Skip(32 * n).Take(32).ToArray());
                n++;
            }

            return true;
        }

        public void Dispose()
        {
            // Turns the LEDs off before closing the stream.
            this.SendLeds(LedDeviceState.CreateEmpty(), true);

            this.device?.Close();
        }

        public void Clear()
        {
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
        }
    }
}
