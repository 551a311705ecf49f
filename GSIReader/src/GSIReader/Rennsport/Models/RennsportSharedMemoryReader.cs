/*
 * Reads Rennsport telemetry from a named memory-mapped file whose first 24 bytes hold six Int32
 * offsets, one per data block. Each getter rereads that header, picks its own slot and marshals
 * the block at that offset into a struct. GetData calls the six getters in turn and bundles the
 * results into a RennsportWrap, so the blocks are read one after another rather than as one
 * snapshot.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    public class RennsportSharedMemoryReader : GameReaderCommon.SharedMemoryReader
    {
        private const string MMF_NAME = "RennsportAPISharedMemory";
        public RennsportSharedMemoryReader() : base(MMF_NAME, 0, false) { }
        /// <summary>
        /// Pins the view's raw pointer, marshals T from pointer + offset, and releases the pointer
        /// in finally so that a marshalling exception still balances AcquirePointer. The offset
        /// plus the size of T must lie inside the mapped view.
        /// </summary>
        private unsafe T ReadStruct<T>(long offset) where T : struct
        {
            byte* pointer = null;
            _accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
            try
            {
                var list = Marshal.PtrToStructure<T>(new System.IntPtr((void*)(pointer + offset)));
                return list;
            }
            finally
            {
                _accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }
        private void GetOffsets(out int o1, out int o2, out int o3, out int o4, out int o5, out int o6)
        {
            // Slot i sits at byte 4 * i, so slot 0 is at byte 0 and slot 5 at byte 20.
            o1 = _accessor.ReadInt32(0);
            o2 = _accessor.ReadInt32(4);
            o3 = _accessor.ReadInt32(8);
            o4 = _accessor.ReadInt32(12);
            o5 = _accessor.ReadInt32(16);
            o6 = _accessor.ReadInt32(20);
        }
        public FRennsportAPIMemoryStartSequenceUpdateData GetStartSequence()
        {
            GetOffsets(out int o1, out int o2, out int o3, out int o4, out int o5, out int o6);
            // If slot 0 held 512, the start-sequence block would be marshalled from byte 512 of
            // the view.
            return ReadStruct<FRennsportAPIMemoryStartSequenceUpdateData>(o1);
        }
        public FRennsportAPIMemoryEntryListUpdateData GetEntryList()
        {
            // The out names are permuted so that o1 receives the second slot (byte 4). In the same
            // way, CarLive uses slot 2, StageInfo slot 3, StageLive slot 4 and TelemetryPoint slot
            // 5.
            GetOffsets(out int o2, out int o1, out int o3, out int o4, out int o5, out int o6);
            return ReadStruct<FRennsportAPIMemoryEntryListUpdateData>(o1);
        }
        public FRennsportAPIMemoryCarLiveUpdateData GetCarLive()
        {
            GetOffsets(out int o2, out int o3, out int o1, out int o4, out int o5, out int o6);
            return ReadStruct<FRennsportAPIMemoryCarLiveUpdateData>(o1);
        }
        public FRennsportAPIMemoryGameplayStageInfoUpdateData GetStageInfo()
        {
            GetOffsets(out int o2, out int o3, out int o4, out int o1, out int o5, out int o6);
            return ReadStruct<FRennsportAPIMemoryGameplayStageInfoUpdateData>(o1);
        }
        public FRennsportAPIMemoryGameplayStageLiveUpdateData GetStageLive()
        {
            GetOffsets(out int o3, out int o4, out int o5, out int o6, out int o1, out int o2);
            return ReadStruct<FRennsportAPIMemoryGameplayStageLiveUpdateData>(o1);
        }
        public FTelemetryPoint GetTelemetryPoint()
        {
            GetOffsets(out int o2, out int o3, out int o4, out int o5, out int o6, out int o1);
            return ReadStruct<FTelemetryPoint>(o1);
        }
        public RennsportWrap GetData()
        {
            return new RennsportWrap
            {
                StartSequence = GetStartSequence(),
                EntryList = GetEntryList(),
                CarLive = GetCarLive(),
                StageInfo = GetStageInfo(),
                StageLive = GetStageLive(),
                TelemetryPoint = GetTelemetryPoint(),
            };
        }
    }
}
