/*
 * Drives a HID LED board with vendor ID 0x4D8 and a caller-given product ID. GetDevice records
 * every non-blank serial number it finds, then opens the first device whose serial matches the
 * request, and sets the packet-ID sequence afterwards through the initializer. SendLeds turns the
 * mapper's colors into a 120-byte frame and drops it when it equals the last frame, unless forced.
 * Otherwise it sends the frame as 32-byte slices, one per packet ID in the sequence. A failed
 * write marks the driver disconnected, after which every later write is skipped.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleLio
{
    public class PSEDDXLedsDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        private HidStream device;
        private int[] Sequence;
        private byte[] oldData = null;
        /// <summary>
        /// Defaults to NeutralLedsMapper; nothing in this class replaces it.
        /// </summary>
        private IPhysicalMapper physicalMapper = new NeutralLedsMapper();

        public IPhysicalMapper GetPhysicalMapper()
        {
            return physicalMapper;
        }

        private PSEDDXLedsDriver(HidStream device)
        {
            this.device = device;
            IsConnected = true;
        }

        public static ILedButtonsDriver GetDevice(int pid, int[] sequence, string requestedSerialNumber)
        {
            var raceDevices = DeviceList.Local.GetHidDevices(0x4D8, pid)
                .ToList();

            foreach (var raceDevice in raceDevices)
            {
                if (!string.IsNullOrEmpty(SerialNumbersStore.GetSerialNumberSafe(raceDevice).Trim()))
                    SerialNumbersStore.AddSerialNumber(0x4D8, pid, SerialNumbersStore.GetSerialNumberSafe(raceDevice).Trim());
            }

            foreach(var raceDevice in raceDevices)
            {
                if (raceDevice != null && SerialNumbersStore.IsMatchingSerialNumber(requestedSerialNumber, raceDevice))
                {
                    return new PSEDDXLedsDriver(raceDevice.Open()) { Sequence = sequence, SerialNumber = SerialNumbersStore.GetSerialNumberSafe(raceDevice) };
                }
            }

            return null;
        }

        private void SendControlSequence(HidStream device, byte packetId, byte[] data)
        {
            if (IsConnected)
            {
                try
                {
                    // Each write is a 64-byte report: byte 0 stays zero, byte 1 holds the packet
                    // ID and the slice starts at byte 2, so a slice may be up to 62 bytes.
                    var buffer = new byte[64];
                    buffer[1] = packetId;
                    Array.Copy(data, 0, buffer, 2, data.Length);
                    device.Write(buffer);
                }
                catch
                {
                    IsConnected = false;
                }
            }
        }

        public virtual IEnumerable<int> GetSequence()
        {
            return Sequence;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            var data = new byte[120];
            // 30 LEDs at 4 bytes each (R, G, B and a zero pad) fill the 120 bytes exactly.
            for (var i = 0; i < 10 * 3; i++)
            {
                var color = physicalMapper.GetColor(i, state);
                data[i * 4] = color.R;
                data[i * 4 + 1] = color.G;
                data[i * 4 + 2] = color.B;
                data[i * 4 + 3] = 0;
            }

            if (!forceRefresh && oldData != null)
            {
                if (this.ByteArrayCompare(oldData, data))
                    return false;
            }

            // Becomes the frame that the next non-forced call compares against.
            oldData = data;
            var seqIdx = 0;
            // Packet n carries bytes n*32 to n*32+31. With four IDs the slices are 0-31, 32-63,
            // 64-95 and 96-119, the last one 24 bytes. A fifth ID would get an empty slice, so its
            // report would carry only the ID.
            foreach (var packetId in GetSequence())
            {
                SendControlSequence(device, (byte)packetId, data.Skip(seqIdx * 32).Take(32).ToArray());
                seqIdx++;
            }


            return true;
        }

        public void Dispose()
        {
            // Sends an empty state with forceRefresh set, so it is written even when it matches
            // the last frame, before the stream closes.
            SendLeds(LedDeviceState.CreateEmpty(), true);
            device?.Close();
        }

        public void Clear()
        {
            SendLeds(LedDeviceState.CreateEmpty(), true);
        }
    }
}
