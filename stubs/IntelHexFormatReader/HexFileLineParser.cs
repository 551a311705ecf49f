// Stand-in for IntelHexFormatReader's HexFileLineParser (outside library, not served): parses one
// Intel HEX record line, ":" then byte count, 16-bit address, record type, data and checksum, all as
// hex pairs; the checksum makes the sum of all the record's bytes 0 (mod 256).
using System;
using System.Globalization;

namespace IntelHexFormatReader
{
    public static class HexFileLineParser
    {
        public static IntelHexRecord ParseLine(string line)
        {
            line = line?.Trim();
            if (string.IsNullOrEmpty(line) || line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
            {
                throw new FormatException("Not an Intel HEX record: " + line);
            }
            var bytes = new byte[(line.Length - 1) / 2];
            byte sum = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    throw new FormatException("Not hexadecimal: " + line);
                }
                sum += bytes[i];
            }
            if (bytes[0] != bytes.Length - 5)
            {
                throw new FormatException("Byte count does not match the record length: " + line);
            }
            if (sum != 0)
            {
                throw new FormatException("Checksum mismatch: " + line);
            }
            var data = new byte[bytes[0]];
            Array.Copy(bytes, 4, data, 0, data.Length);
            return new IntelHexRecord { ByteCount = bytes[0], Address = (bytes[1] << 8) | bytes[2], RecordType = bytes[3], Bytes = data };
        }
    }
}
