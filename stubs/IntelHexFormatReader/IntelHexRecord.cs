// Stand-in for IntelHexFormatReader's record type (outside library, not served): one parsed Intel
// HEX record, holding only the data byte count its callers read.
namespace IntelHexFormatReader
{
    public class IntelHexRecord
    {
        public int ByteCount { get; set; }
    }
}
