using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using XPlaneReader.Core;

namespace XPlaneReader
{
    public partial class XPlaneDataReader
    {
        /// <summary>
        /// Writes the requested dataref names into the shared table for the simulator plugin to
        /// resolve: each entry is reset to pending (the plugin sets its type, offset and ready
        /// flags), the client entry count is set and the update counter bumped, all inside the
        /// header's isWriting flag. A read-only reader never writes the table.
        /// </summary>
        private unsafe void SetRequestedDataRefsInternal(List<RequestedDataRef> requests)
        {
            if (!IsConnected || ReadOnlyDataRefs || _tableReader?.Accessor == null)
                return;

            var accessor = _tableReader.Accessor;
            int headerSize = sizeof(SHDataRefTableHeader);
            int entrySize = Marshal.SizeOf<SHDataRefEntry>();
            long isWritingOffset = Marshal.OffsetOf<SHDataRefTableHeader>(nameof(SHDataRefTableHeader.isWriting)).ToInt64();
            long counterOffset = Marshal.OffsetOf<SHDataRefTableHeader>(nameof(SHDataRefTableHeader.updateCounter)).ToInt64();
            long countOffset = Marshal.OffsetOf<SHDataRefTableHeader>(nameof(SHDataRefTableHeader.clientEntryCount)).ToInt64();

            int count = Math.Min(requests.Count, SHDataRefTable.kMaxDataRefs);

            accessor.Write(isWritingOffset, 1u);
            try
            {
                for (int i = 0; i < count; i++)
                {
                    var entry = new SHDataRefEntry { isPending = 1 };
                    byte[] nameBytes = Encoding.UTF8.GetBytes(requests[i].Name ?? string.Empty);
                    int len = Math.Min(127, nameBytes.Length);
                    for (int c = 0; c < len; c++)
                        entry.cDataRefName[c] = nameBytes[c];
                    entry.nameLen = (byte)(len + 1);
                    accessor.Write(headerSize + (long)i * entrySize, ref entry);
                }

                accessor.Write(countOffset, (uint)count);
                accessor.Write(counterOffset, accessor.ReadUInt32(counterOffset) + 1);
            }
            finally
            {
                accessor.Write(isWritingOffset, 0u);
            }
        }
    }
}
