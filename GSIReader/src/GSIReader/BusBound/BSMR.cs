/*
 * Reads the bus game's Game structure from a named shared-memory block.
 */
using GameReaderCommon;

namespace GSIReader.BusBound
{
    public class BSMR : SharedMemoryReader<BusGameTelemetry.Game>
    {
        public BSMR(string mmfName) : base(mmfName, false)
        {
        }
    }
}
