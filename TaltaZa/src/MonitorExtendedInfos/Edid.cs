using System;
using System.Text;

namespace TaltaZa.MonitorExtendedInfos
{
    /// <summary>
    /// Reads the identification of a monitor from its 128-byte EDID base block: the model name
    /// (display descriptor 0xFC) and the serial number (descriptor 0xFF, else the numeric serial).
    /// </summary>
    public class Edid
    {
        private static readonly byte[] header = { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };

        public Edid(byte[] data)
        {
            if (data == null || data.Length < 128)
            {
                throw new ArgumentException("EDID data must hold at least 128 bytes", nameof(data));
            }
            for (int i = 0; i < header.Length; i++)
            {
                if (data[i] != header[i])
                {
                    throw new ArgumentException("EDID header is not valid", nameof(data));
                }
            }

            // Four 18-byte descriptors follow the fixed fields; a display descriptor starts with
            // three zero bytes and carries its tag in the fourth.
            for (int offset = 54; offset <= 108; offset += 18)
            {
                if (data[offset] != 0 || data[offset + 1] != 0 || data[offset + 2] != 0)
                {
                    continue;
                }
                var text = ReadDescriptorText(data, offset + 5);
                switch (data[offset + 3])
                {
                    case 0xFC:
                        Model = text;
                        break;
                    case 0xFF:
                        SerialNo = text;
                        break;
                }
            }

            if (string.IsNullOrEmpty(SerialNo))
            {
                uint serial = BitConverter.ToUInt32(data, 12);
                SerialNo = serial != 0 ? serial.ToString() : null;
            }
        }

        public string Model { get; }

        public string SerialNo { get; }

        private static string ReadDescriptorText(byte[] data, int start)
        {
            var sb = new StringBuilder();
            for (int i = start; i < start + 13; i++)
            {
                if (data[i] == 0x0A || data[i] == 0x00)
                {
                    break;
                }
                sb.Append((char)data[i]);
            }
            return sb.ToString().Trim();
        }
    }
}
