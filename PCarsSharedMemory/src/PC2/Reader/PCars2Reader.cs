using PCarsSharedMemory.PC2.Models;

namespace PCarsSharedMemory.PC2.Reader
{
    public class PCars2Reader : PCars2SharedMemoryReader<PCars2APIStruct>
    {
        /// <summary>
        /// The base reads the block's write counter through this; it is odd while the game writes.
        /// </summary>
        protected override uint SequenceNumber(PCars2APIStruct data) => data.mSequenceNumber;
    }
}
