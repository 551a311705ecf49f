/*
 * Builds a Simagic wheel driver through the USB path only, with a two-second forced refresh delay
 * and no wheelbase fallback.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicMark300Manager : LedsGenericManager<SimagicWheelDriver>
    {
        public override int ForceRefreshDelaySeconds => 2;

        public override SimagicWheelDriver GetDriver()
        {
            // The encoder groups are listed 9 before 8, so their mapper order is the reverse of
            // their indexes; activeButtonCounts holds 10+19, which is 29, beside 17.
            return SimagicWheelDriver.GetDevice(new PhysicalMapper(
                new ButtonGroupMap(0, 1), new ButtonGroupMap(1, 1), new ButtonGroupMap(2, 1), new ButtonGroupMap(3, 1),
                new ButtonGroupMap(4, 1), new ButtonGroupMap(5, 1), new ButtonGroupMap(6, 1), new ButtonGroupMap(7, 1),
                new LedRangeMap(start: 0, count: 9),               
                new ButtonGroupMap(9, 12), //encoder led group
                new ButtonGroupMap(8, 12),
                new ButtonGroupMap(10, 1), new ButtonGroupMap(11, 1)
                
            ), productId: 0x0808, rawLedCount: 41, activeButtonCounts: new[] { 10+19, 17 }, ledOffset: 0);
        }
    }
}
