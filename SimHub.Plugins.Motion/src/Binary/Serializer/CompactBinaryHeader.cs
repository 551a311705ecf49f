/*
 * Fixed 128-byte, byte-packed header of five 64-bit fields; the 88 bytes after them stay unnamed.
 */
using System.Runtime.InteropServices;

namespace SimHub.Plugins.Motion.Binary.Serializer;

[StructLayout(LayoutKind.Sequential, Size = 128, Pack = 1)]
internal struct CompactBinaryHeader
{
    public long DataTypeId;
    public long Version;
    public long RecordCount;
    public long MetadataPosition;
    public long KeyRecordsIndexPosition;
}
