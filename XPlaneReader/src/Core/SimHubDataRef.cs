using System.Runtime.InteropServices;

namespace XPlaneReader.Core
{

    /// <summary>
    /// Pack = 1 leaves no padding, so five uints make a 20-byte header that must match the writer
    /// byte for byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SHDataRefTableHeader
    {
        /// <summary>Counter that changes whenever the entries are updated.</summary>
        public uint updateCounter;

        /// <summary>Data ref "writing in progress" flag required to assert update times on shared memory</summary>
        public uint isWriting;

        /// <summary>Byte offset where <see cref="SHDataRefValues.data"/> begins in SHDataRefValues struct</summary>
        public uint dataStart;

        /// <summary>Total byte size used by SHDataRefValues struct.</summary>
        public uint dataSize;

        /// <summary>Number of active client dataref requests.</summary>
        public uint clientEntryCount;
    }



    /// <summary>
    /// Field order and Pack = 1 must match the writer exactly. ReadDataRefEntries steps through the
    /// entries by Marshal.SizeOf of this struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public unsafe struct SHDataRefEntry
    {
        private const int cMaxDataTypeNameLen = 127;

        /// <summary>Byte offset in SHDataRefValues::data.</summary>
        public uint offset;

        /// <summary>Data type (see SHDataRefType).</summary>
        public SHDataRefType type;

        /// <summary>DataRefs plugin "Writable" flag, i.e. allow write-back to X-Plane.</summary>
        public byte writable;     // 0/1

        /// <summary>Array length for vector dataRefs (0 = scalar).</summary>
        public byte arrayCount;

        // The written length of the DataRef name (includes the '\0').
        public byte nameLen;

        // The name of the DataRef ("⟨Plugin⟩/⟨feature⟩⟨parameter⟩")
        public fixed byte cDataRefName[cMaxDataTypeNameLen + 1];

        /// <summary>
        /// UpdateData gives isInvalid priority over isPluginReady; any other combination counts as
        /// pending.
        /// </summary>
        public byte isPending;      // awaiting XPLMFindDataRef
        public byte isInvalid;      // tried & failed
        public byte isPluginReady;  // cached handle valid
        public byte pad;

        public string GetName()
        {
            // nameLen counts the terminating zero, so the text is one byte shorter. For example,
            // nameLen 12 gives 11 bytes, and nameLen 0 gives an empty string.
            int len = this.nameLen > 0 ? this.nameLen - 1 : 0;
            // nameLen is a byte and can yield up to 254. The clamp keeps the copy inside the
            // 128-byte name buffer.
            if (len > cMaxDataTypeNameLen + 1) len = cMaxDataTypeNameLen + 1;
            if (len <= 0) return string.Empty;
            // Read from fixed buffer into byte[] copy for P/Invoke safety
            byte[] tmp = new byte[len];
            fixed (byte* p = this.cDataRefName)
            {
                for (int i = 0; i < len; i++) tmp[i] = p[i];
            }
            return System.Text.Encoding.UTF8.GetString(tmp);
        }
    }


    /// <summary>
    /// Only the first entry is declared here. Later entries follow it directly and are reached by
    /// pointer arithmetic in ReadDataRefEntries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public unsafe struct SHDataRefTable
    {
        /// <summary>
        /// Upper bound applied to clientEntryCount before entries are read.
        /// </summary>
        public const int kMaxDataRefs = 512;      // holds exactly 512 entries

        // Header (SHDataRefTableHeader struct, sending directly to marshall struct).
        public SHDataRefTableHeader tableHeader;

        // Entries (has to be marshalled maually SHDataRefEntry struct)
        public SHDataRefEntry entries;
    }

    /// <summary>
    /// The 8-byte sequence pair comes before data, so data starts at byte 8. ReadDataRefValue takes
    /// this offset from Marshal.OffsetOf rather than a constant.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public unsafe struct SHDataRefValues
    {
        /// <summary>
        /// 131072 bytes; an entry's offset plus its element bytes must not go past this.
        /// </summary>
        public const int kMaxData = 131072;

        // Memory-barrier pair.
        public fixed uint sequence[2];        // [++] : [--]

        // Where the data references are written:
        // (Access with: *(T*)(data + entry.offset))
        public fixed byte data[kMaxData];     // [0 … kMaxData‑1]
    }


}
