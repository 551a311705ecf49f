// Stand-in for IntelHexFormatReader's record type (outside library, not served): one parsed Intel
// HEX record: its data byte count, load address, record type and data bytes.
namespace IntelHexFormatReader
{
    public class IntelHexRecord
    {
        public int ByteCount { get; set; }

        public int Address { get; set; }

        public int RecordType { get; set; }

        public byte[] Bytes { get; set; }
    }
}
