using PCarsSharedMemory.AMS2.Models;

namespace PCarsSharedMemory.AMS2.Reader
{
    public class AMS2Reader : PCars2SharedMemoryReader<AMS2APIStruct>
    {
        /// <summary>
        /// Points the generic reader at this layout's sequence counter, mSequenceNumber.
        /// </summary>
        protected override uint SequenceNumber(AMS2APIStruct data) => data.mSequenceNumber;
    }
}
