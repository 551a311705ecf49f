/*
 * Gives the generic LED manager a SimagicBaseDriver whose mapper shifts 50 logical LED indexes by
 * 13, so logical index 13 lands on physical index 0.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicBaseManager : LedsGenericManager<LanleLio.Interfaces.ILedButtonsDriver>
    {
        private const int BaseLedCount = 50;
        private const int LedOffset = 13; 
        public override int ForceRefreshDelaySeconds => 0;
        public override LanleLio.Interfaces.ILedButtonsDriver GetDriver() => LanleLio.SimagicBaseDriver.GetDevice(GetBaseMapper());

        private IPhysicalMapper GetBaseMapper()
        {
            IMap[] maps = new IMap[BaseLedCount];
            for (int i = 0; i < BaseLedCount; i++)
            {
                // Adding BaseLedCount first keeps the operand non-negative, since C# % keeps the
                // dividend's sign: i = 0 gives (0 - 13 + 50) % 50 = 37, and i = 49 gives 36.
                int physicalIndex = (i - LedOffset + BaseLedCount) % BaseLedCount;
                maps[i] = new LedMap(physicalIndex);
            }
            return new PhysicalMapper(maps);
        }
    }
}
