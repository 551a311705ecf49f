/*
 * Connects to three named shared-memory blocks (the main simulator state, a table of requested
 * data references and a block of their values) and builds one XPlaneDataResult per UpdateData
 * call. TryConnect opens all three or keeps none, then passes the stored request list to
 * SetRequestedDataRefsInternal and raises OnConnect. UpdateData may only run while connected; it
 * re-reads table entries only when the header's update counter changes, checks them against the
 * requested names, and reads each mapped value straight from the values block at the entry's
 * offset. Dispose closes every reader and is reused by the connect path to reset state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using TaltaZa.Extensions;
using XPlaneReader.Core;

namespace XPlaneReader
{
    public partial class XPlaneDataReader : IDisposable
    {
        /// <summary>
        /// Readers for the main state, the request table and the values block; all three are null
        /// while disconnected.
        /// </summary>
        private SharedMemoryReader<SimHubSharedData> _dataReader;
        private SharedMemoryReader<SHDataRefTable> _tableReader;
        private SharedMemoryReader<SHDataRefValues> _valuesReader;
        public EventHandler OnConnect;

        /// <summary>
        /// When true, SetRequestedDataRefs throws and the cached entries are never checked against
        /// the request list.
        /// </summary>
        public bool ReadOnlyDataRefs { get; set; }

        public XPlaneDataReader(bool readOnlyDataRefs)
        {
            this.ReadOnlyDataRefs = readOnlyDataRefs;
        }

        public bool IsConnected { get; private set; }
        public XPlaneDataResult Latest { get; private set; }
        /// <summary>
        /// Starts at MinValue so the first attempt is never debounced.
        /// </summary>
        private DateTime _lastFailedConnect = DateTime.MinValue;

        /// <summary>
        /// Seeded with int.MaxValue as the counter so the first UpdateData loads the entries,
        /// unless the producer's counter happens to equal 2147483647.
        /// </summary>
        private SHDataRefTableHeader _lastHeader = new SHDataRefTableHeader { updateCounter = int.MaxValue };
        /// <summary>
        /// Last snapshot of table entries in table order, rebuilt only when the header counter
        /// changes.
        /// </summary>
        private List<SHDataRefEntry> _cachedEntries = new List<SHDataRefEntry>();

        public ConnectResult TryConnect(bool force = false)
        {
            if (IsConnected)
                return ConnectResult.SuccessResult();

            // Unless forced, an attempt within 1000 ms of the last failure returns Debounced. A
            // failure at 0 ms makes a call at 400 ms debounce and one at 1200 ms try again.
            if (!force)
            {
                var now = DateTime.UtcNow;
                if ((now - _lastFailedConnect).TotalMilliseconds < 1000) // 1s debounce
                    return ConnectResult.Debounced();
            }

            // Drops any partly opened readers left from an earlier attempt before creating new
            // ones.
            Dispose();

            try
            {
                // Each block is opened with the marshalled size of its struct, so the view covers
                // exactly that struct. The table is the only block opened writable, and any
                // missing block aborts the attempt through ConnectFailure.
                _dataReader = new SharedMemoryReader<SimHubSharedData>("SimHub.XPlane.SharedMemory", Marshal.SizeOf(typeof(SimHubSharedData)));
                if (!_dataReader.TryOpen(false))
                    return ConnectFailure(null, "Primary sharedMemory not found");

                _tableReader = new SharedMemoryReader<SHDataRefTable>("SimHub.XPlane.SharedMemory.Extra.Table", Marshal.SizeOf(typeof(SHDataRefTable)));
                if (!_tableReader.TryOpen(true))
                    return ConnectFailure(null, "Data table sharedMemory not found");

                _valuesReader = new SharedMemoryReader<SHDataRefValues>("SimHub.XPlane.SharedMemory.Extra.Values", Marshal.SizeOf(typeof(SHDataRefValues)));
                if (!_valuesReader.TryOpen(false))
                    return ConnectFailure(null, "Data table values sharedMemory not found");

                // IsConnected is set before the request list is passed on and OnConnect runs. An
                // exception from either is caught below, which disposes the readers and reports
                // failure.
                IsConnected = true;

                SetRequestedDataRefsInternal(currentRequests);
                OnConnect?.Invoke(this, EventArgs.Empty);

                return ConnectResult.SuccessResult();
            }
            catch (Exception ex)
            {
                return ConnectFailure(ex, null);
            }
        }


        /// <summary>
        /// Records the failure time for the debounce and closes whatever was opened.
        /// </summary>
        private ConnectResult ConnectFailure(Exception ex, string message)
        {
            _lastFailedConnect = DateTime.UtcNow;
            Dispose();
            return ConnectResult.Failure(ex, message);
        }



        /// <summary>
        /// Reads state, header, entries and values in that order. Throws when not connected, and
        /// passes on ReadTableHeader's exception if the header stays in writing state.
        /// </summary>
        public void UpdateData()
        {
            if (!IsConnected)
                throw new InvalidOperationException("Not connected.");

            var simData = _dataReader.Read();
            var header = ReadTableHeader();


            // Entry structs are only re-marshalled when the producer changes the counter;
            // otherwise the cached list is reused.
            if (_lastHeader.updateCounter != header.updateCounter)
            {
                _cachedEntries = ReadDataRefEntries(header.clientEntryCount);
                _lastHeader = header;
            }

            // Runs after the entry refresh so the comparison sees the newest names.
            EnsureRequestedEntriesStillSynchronized();
            var dataRefs = new Dictionary<string, DataRefResult>();
            // Names key the dictionary, so a name listed twice keeps the later entry's result.
            foreach (var entry in _cachedEntries)
            {
                string name = entry.GetName();
                // isInvalid takes precedence over isPluginReady, so an entry with both set reports
                // NotFound; any entry that is neither invalid nor ready is Pending.
                DataRefStatus status =
                    entry.isInvalid == 1 ? DataRefStatus.NotFound :
                    entry.isPluginReady == 1 ? DataRefStatus.Mapped :
                    DataRefStatus.Pending;

                // Only Mapped entries read from the values block; every other status carries a
                // null Value.
                var result = new DataRefResult
                {
                    Status = status,
                    Value = status == DataRefStatus.Mapped ? ReadDataRefValue(entry) : null
                };
                dataRefs[name] = result;
            }

            // lastActivity moves only when the frame counter is non-zero and has grown: counters
            // 10 then 12 update it, 12 then 12 do not. A smaller counter is still stored, so
            // growth from it counts later.
            if (simData.frame_counter > 0 && simData.frame_counter > lastFrameCounter)
                lastActivity = DateTime.UtcNow;

            lastFrameCounter = simData.frame_counter;

            // IsSimActive is true when the counter advanced less than 500 seconds ago, and false
            // before any advance because lastActivity starts at MinValue. UpdateComputedData then
            // fills the derived vectors and returns the same object.
            Latest = new XPlaneDataResult
            {
                SharedData = simData,
                DataRefs = dataRefs,
                FrameCounter = simData.frame_counter,
                IsGameConnected = simData.is_game_connected != 0,
                IsPaused = simData.is_paused != 0,
                Timestamp = DateTime.UtcNow,

                AircraftDescription = DecodeCString(simData.aircraft_description),
                AircraftAuthor = DecodeCString(simData.aircraft_author),
                AircraftUiName = DecodeCString(simData.aircraft_ui_name),
                AircraftFile = DecodeCString(simData.aircraft_file),
                AircraftPath = DecodeCString(simData.aircraft_path),
                IsSimActive = (DateTime.UtcNow - lastActivity).TotalSeconds < 500
            }.UpdateComputedData();
        }

        /// <summary>
        /// Cuts at the first zero byte, or decodes the whole buffer when none is present.
        /// </summary>
        private static string DecodeCString(byte[] bytes)
        {
            int end = Array.IndexOf(bytes, (byte)0);
            if (end < 0) end = bytes.Length;
            return Encoding.UTF8.GetString(bytes, 0, end);
        }


        /// <summary>
        /// Reads the entry's value from the values view and copies it into a boxed scalar or a new
        /// managed array, so the result stays valid after the pointer is released.
        /// </summary>
        private unsafe object ReadDataRefValue(SHDataRefEntry entry)
        {
            // An arrayCount of 0 marks a scalar and counts as one element; scalar types ignore the
            // count when reading.
            int count = entry.arrayCount > 0 ? entry.arrayCount : 1;

            // Unknown types have size 0 and return null without reading.
            int elementSize = GetElementSize(entry.type);
            if (elementSize <= 0)
                return null;

            int elementCount = IsArrayType(entry.type) ? count : 1;
            // Rejects reads that run past the data area. A FloatArray of 8 at offset 131040 ends
            // at 131072 and is read, while at offset 131044 it would end at 131076 and returns
            // null. The sum is computed as a long.
            long end = entry.offset + (long)elementSize * elementCount;
            if (end > SHDataRefValues.kMaxData)
                return null;

            byte* basePtr = null;
            // AcquirePointer is paired with ReleasePointer in finally, so the handle is released
            // on every return path.
            _valuesReader.Accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
            // The address adds the view's PointerOffset and the field offset of data, which lies
            // after the two-element sequence array, to the entry's byte offset.
            try
            {
                // Data array is starting after the sequence[2]
                byte* dataPtr = basePtr + (int)_valuesReader.Accessor.PointerOffset + Marshal.OffsetOf<SHDataRefValues>(nameof(SHDataRefValues.data)).ToInt32() + entry.offset;

                switch (entry.type)
                {
                    case SHDataRefType.Float:
                        return *(float*)dataPtr;
                    case SHDataRefType.Double:
                        return *(double*)dataPtr;
                    case SHDataRefType.Int:
                        return *(int*)dataPtr;
                    case SHDataRefType.FloatArray:
                        var floats = new float[count];
                        for (int i = 0; i < count; i++) floats[i] = ((float*)dataPtr)[i];
                        return floats;
                    case SHDataRefType.DoubleArray:
                        var doubles = new double[count];
                        for (int i = 0; i < count; i++) doubles[i] = ((double*)dataPtr)[i];
                        return doubles;
                    case SHDataRefType.IntArray:
                        var ints = new int[count];
                        for (int i = 0; i < count; i++) ints[i] = ((int*)dataPtr)[i];
                        return ints;
                    // IntArrayAsByte copies one byte per element rather than four.
                    case SHDataRefType.IntArrayAsByte:
                        var bytes = new byte[count];
                        for (int i = 0; i < count; i++) bytes[i] = dataPtr[i];
                        return bytes;
                    default:
                        return null;
                }
            }
            finally
            {
                _valuesReader.Accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }

        /// <summary>
        /// Returns the size in bytes of one element for each known type; array types share their
        /// scalar's size.
        /// </summary>
        private static int GetElementSize(SHDataRefType type)
        {
            switch (type)
            {
                case SHDataRefType.Float:
                case SHDataRefType.FloatArray:
                    return sizeof(float);
                case SHDataRefType.Double:
                case SHDataRefType.DoubleArray:
                    return sizeof(double);
                case SHDataRefType.Int:
                case SHDataRefType.IntArray:
                    return sizeof(int);
                case SHDataRefType.IntArrayAsByte:
                    return sizeof(byte);
                default:
                    return 0;
            }
        }

        private static bool IsArrayType(SHDataRefType type)
        {
            return type == SHDataRefType.FloatArray
                || type == SHDataRefType.DoubleArray
                || type == SHDataRefType.IntArray
                || type == SHDataRefType.IntArrayAsByte;
        }

        /// <summary>
        /// Makes up to 11 reads, sleeping 16 ms between them but not after the last. It gives up
        /// after about 160 ms of waiting while isWriting stays non-zero.
        /// </summary>
        private SHDataRefTableHeader ReadTableHeader()
        {
            int size = Marshal.SizeOf<SHDataRefTableHeader>();
            byte[] buffer = new byte[size];

            const int maxRetries = 10;
            const int delayMs = 16; // ~1 frame at 60Hz

            for (int retry = 0; retry <= maxRetries; retry++)
            {
                _tableReader.Accessor.ReadArray(0, buffer, 0, size);
                // The buffer is pinned so PtrToStructure can read from its address, and it is
                // freed in finally whether or not the snapshot is returned.
                var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    var header = Marshal.PtrToStructure<SHDataRefTableHeader>(handle.AddrOfPinnedObject());
                    if (header.isWriting == 0)
                        return header; // Stable snapshot

                    // else: still writing, try again
                }
                finally
                {
                    handle.Free();
                }

                if (retry < maxRetries)
                    System.Threading.Thread.Sleep(delayMs);
            }

            throw new InvalidOperationException("Failed to read stable SHDataRefTableHeader (still being written after retries).");
        }

        /// <summary>
        /// Clamps count to 512, then marshals each entry from just past the header at a stride of
        /// Marshal.SizeOf&lt;SHDataRefEntry&gt;(), keeping table order.
        /// </summary>
        private unsafe List<SHDataRefEntry> ReadDataRefEntries(uint count)
        {
            if (count > SHDataRefTable.kMaxDataRefs)
                count = SHDataRefTable.kMaxDataRefs;

            var list = new List<SHDataRefEntry>((int)count);

            byte* basePtr = null;
            _tableReader.Accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
            try
            {
                byte* entriesStart = basePtr + (int)_tableReader.Accessor.PointerOffset + sizeof(SHDataRefTableHeader);
                int entrySize = Marshal.SizeOf<SHDataRefEntry>();

                for (int i = 0; i < count; i++)
                {
                    var entryPtr = (SHDataRefEntry*)(entriesStart + (i * entrySize));
                    var entry = Marshal.PtrToStructure<SHDataRefEntry>((IntPtr)entryPtr);
                    list.Add(entry);
                }

                return list;
            }
            finally
            {
                _tableReader.Accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }

        /// <summary>
        /// The requested list is kept while disconnected and passed on after the next successful
        /// TryConnect.
        /// </summary>
        private List<RequestedDataRef> currentRequests = new List<RequestedDataRef>();

        public void SetRequestedDataRefs(IEnumerable<RequestedDataRef> requests)
        {
            if (ReadOnlyDataRefs) throw new Exception("DataRefs can't be written");
            // ToList copies the sequence, so later changes to the caller's collection are not
            // seen; null becomes an empty list.
            currentRequests = requests?.ToList() ?? new List<RequestedDataRef>();
            if (IsConnected)
                SetRequestedDataRefsInternal(currentRequests);
        }

        private uint lastFrameCounter = 0;
        private DateTime lastActivity = DateTime.MinValue;
        /// <summary>
        /// Compares requests with cached entries by count, then position by position using ordinal
        /// names, and any difference hands the whole list to SetRequestedDataRefsInternal again.
        /// For requests [a, b] and entries [a, c], the second comparison fails and the list is
        /// passed again.
        /// </summary>
        private void EnsureRequestedEntriesStillSynchronized()
        {
            if (!IsConnected)
                return;

            if (ReadOnlyDataRefs)
            {

                return;
            }

            if (_cachedEntries.Count != currentRequests.Count)
            {

                SetRequestedDataRefsInternal(currentRequests);
                return;
            }

            for (int i = 0; i < currentRequests.Count; i++)
            {
                if (!string.Equals(currentRequests[i].Name, _cachedEntries[i].GetName(), StringComparison.Ordinal))
                {

                    SetRequestedDataRefsInternal(currentRequests);
                    return;
                }
            }
        }





        /// <summary>
        /// Closes and nulls all three readers and clears IsConnected. Readers that are already null
        /// are skipped, so repeat calls do nothing further.
        /// </summary>
        public void Dispose()
        {

            _dataReader?.Close();
            _tableReader?.Close();
            _valuesReader?.Close();

            _dataReader = null;
            _tableReader = null;
            _valuesReader = null;

            IsConnected = false;
        }
    }

}
