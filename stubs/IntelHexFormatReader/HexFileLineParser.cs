// Stand-in for IntelHexFormatReader (outside library, not served): the parser of one Intel HEX record
// line (":LLAAAATT<data>CC"), giving the record's data byte count. The line's length and checksum are
// checked; a bad line throws.
using System;
using System.Globalization;

namespace IntelHexFormatReader
{
    public class IntelHexRecord
    {
        public int ByteCount { get; set; }
    }

    public static class HexFileLineParser
    {
        public static IntelHexRecord ParseLine(string line)
        {
            if (line == null || line.Length < 11 || line[0] != ':' || line.Length % 2 == 0)
            {
                throw new FormatException("Not an Intel HEX record: " + line);
            }
            var bytes = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(line.Substring(1 + i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            int byteCount = bytes[0];
            if (bytes.Length != byteCount + 5)
            {
                throw new FormatException("The record's length does not match its byte count: " + line);
            }
            // All bytes of the record, checksum included, add up to 0 modulo 256.
            int sum = 0;
            foreach (var b in bytes)
            {
                sum += b;
            }
            if ((sum & 0xFF) != 0)
            {
                throw new FormatException("Bad checksum in record: " + line);
            }
            return new IntelHexRecord { ByteCount = byteCount };
        }
    }
}
